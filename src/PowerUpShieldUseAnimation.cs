/*
 * Plays a shield that turns and grows into view, then bursts apart. The pieces move outward or
 * grow and fade. The object is destroyed once every piece's fade has completed, or when the game
 * resets.
 */
using UnityEngine;
using Holoville.HOTween;
using iSlash;

public class PowerUpShieldUseAnimation : MonoBehaviour
{
		int completedAnimCount;

		[Header("Sounds")]
		public AudioClip fxSound;

		[Header("Linked Objects")]
		public GameObject shield;

		public Transform[] pieces;

		public GameObject hitParticles;

		void Awake ()
		{
				// The shield starts at zero scale so the scale tween can grow it to full size.
				shield.transform.localScale = Vector3.zero;
		}

		void Start ()
		{
				PlayAnimation();
		}

		void PlayAnimation ()
		{
				// The From tween starts at a 60° y rotation and returns to the current one. It
				// shares the scale tween's delay and duration, and the scale tween's completion
				// starts the burst.
				HOTween.From(shield.transform, 0.25f, new TweenParms()
			             .Delay(0.2f)
			             .Prop("localRotation", new Vector3(0, 60, 0))
			             .Ease(EaseType.EaseOutSine));
				HOTween.To(shield.transform, 0.25f, new TweenParms()
			           .Delay(0.2f)
			           .Prop("localScale", new Vector3(1, 1, 1))
			           .Ease(EaseType.EaseOutSine)
			           .OnComplete(ExplodeShield));
				SoundManager.Instance.Play(fxSound, 1);
		}

		void ExplodeShield ()
		{
				hitParticles.SetActive(true);
				shield.SetActive(false);
				var transparent = new Color(1, 1, 1, 0);
				for (var i = 0; i < pieces.Length; i++) {
						var piece = pieces [i];
						piece.gameObject.SetActive(true);
						var pos = piece.localPosition;
						// The piece moves 0.7 units along the direction given by Math.Angle2D
						// between (1, 0) and its local xy position, which is treated as degrees.
						var ang = Math.Angle2D(1, 0, pos.x, pos.y) * Mathf.Deg2Rad;
						pos.x += Mathf.Cos(ang) * 0.7f;
						pos.y += Mathf.Sin(ang) * 0.7f;
						// Every piece but the last moves outward. The last one stays in place and
						// scales to 1.4 instead.
						if (i < pieces.Length - 1) {
								HOTween.To(piece, 0.75f, new TweenParms()
					           .Prop("localPosition", pos)
					           .Ease(EaseType.EaseOutExpo));
						}
						else {
								HOTween.To(piece, 0.75f, new TweenParms()
					           .Prop("localScale", new Vector3(1.4f, 1.4f, 1))
					           .Ease(EaseType.EaseOutExpo));
						}

						// Every piece's fade reports completion. If pieces is empty, no fade runs
						// and only a game reset destroys the object.
						HOTween.To(piece.GetComponent <Renderer>().material, 0.5f, new TweenParms()
						           .Delay(0.25f)
						           .Prop("color", transparent)
						           .OnComplete(OnAnimationComplete));
				}
		}

		void OnAnimationComplete ()
		{
				completedAnimCount++;
				// The object is destroyed only after all pieces have faded, so no fade is cut
				// short.
				if (completedAnimCount == pieces.Length) {
						DestroyGameObject();
				}
		}

		void DestroyGameObject ()
		{
				Destroy(gameObject);
		}
	
		void OnEnable ()
		{
				EventManager.OnGameReset += DestroyGameObject;
		}
		
		void OnDisable ()
		{
				UnregisterEvents();
		}
		
		void OnDestroy ()
		{
				UnregisterEvents();
		}
		
		void UnregisterEvents ()
		{
				EventManager.OnGameReset -= DestroyGameObject;
		}
}
