/*
 * Shows a booster icon. It turns in and grows to full size, keeps growing to 1.2 while on show,
 * then either flies to its target at targetScale or is removed. Each stage is reported to the
 * controller given to Play. KillAnimation called before the appearance ends only sets willKill,
 * which OnAppearAnimDidFinish then honours. A game reset destroys the object, and disabling it
 * kills the tweens on its transform.
 */
using UnityEngine;
using Holoville.HOTween;
using iSlash;

public class PowerUpShowAnimation : MonoBehaviour
{
	
		[Header("Sounds")]
		public AudioClip introSound;

		public Vector3 targetScale = new Vector3(0.175f, 0.175f, 1);

		public float showCaseDuration = 0.75f;

		public float showCaseShortDuration = 0.5f;

		protected PowerUpShowController controller;

		protected SoundManager soundManager;

		Vector3 targetPosition;

		bool isAppearAnimDidFinish;

		[System.NonSerialized]
		public bool willKill;

		[System.NonSerialized]
		public BoosterType boosterType;

		void Start ()
		{
				transform.localScale = Vector3.zero;
		}
		
		public void Play (PowerUpShowController aController, Vector3 aTargetPosition, bool shortAnimation)
		{
				controller = aController;
				targetPosition = aTargetPosition;
				soundManager = SoundManager.Instance;

				PlayAnimation(shortAnimation);
					
				if (introSound != null) {
						soundManager.Play(introSound, 1);
				}
		}

		protected virtual void PlayAnimation (bool quick)
		{
				float appearDuration, showDuration;

				// Normal mode uses a 0.35 s appearance and showCaseDuration (0.75 by default).
				// Quick mode uses 0.3 s and showCaseShortDuration (0.5 by default).
				if (!quick) {
						appearDuration = 0.35f;
						showDuration = showCaseDuration;
				}
				else {
						appearDuration = 0.3f;
						showDuration = showCaseShortDuration;
				}
				HOTween.From(transform, appearDuration, new TweenParms()
			             .IntId(Config.tweenIdGame)
			             .Prop("localRotation", new Vector3(0, 60, 0))
			             .Ease(EaseType.EaseOutSine));
				var t1 = HOTween.To(transform, appearDuration, new TweenParms()
				                    .Prop("localScale", new Vector3(1, 1, 1)));
				var t2 = HOTween.To(transform, showDuration, new TweenParms()
				                    .Prop("localScale", new Vector3(1.2f, 1.2f, 1.2f)));
				// The sequence plays t1, then t2, so a normal run reaches OnAppearAnimDidFinish
				// after 0.35 + 0.75 = 1.1 s. The From rotation runs alongside t1.
				var sequence = new Sequence(new SequenceParms()
				                            .IntId(Config.tweenIdGame)
				                            .OnComplete(OnAppearAnimDidFinish));
				sequence.Append(t1);
				sequence.Append(t2);
				sequence.Play();
		}

		void OnAppearAnimDidFinish ()
		{
				isAppearAnimDidFinish = true;
				// The controller is told first, so it can start the next queued animation before
				// this one leaves or is removed.
				controller.OnPowerUpShowAnimAppearAnimDidFinish(this);
				if (willKill) {
						KillAnimation();
				}
				else {
						GotoThePlace();
				}
		}

		void GotoThePlace ()
		{
				HOTween.To(transform, 0.2f, new TweenParms()
			           .IntId(Config.tweenIdGame)
			           .Prop("localScale", targetScale)
			           .Ease(EaseType.EaseOutSine));
				HOTween.To(transform, 0.2f, new TweenParms()
			           .IntId(Config.tweenIdGame)
			           .Prop("position", targetPosition)
			           .Ease(EaseType.EaseOutSine)
			           .OnComplete(OnGotoThePlaceAnimDidFinish));
		}

		void OnGotoThePlaceAnimDidFinish ()
		{
				controller.OnPowerUpShowAnimGotoPlaceAnimDidFinish(this);
				DestroyGameObject();
		}

		void DestroyGameObject ()
		{
				Destroy(gameObject);
		}

		public void KillAnimation ()
		{
				// Once the appearance has finished, removal is immediate and reported. Before
				// that, it is only deferred.
				if (isAppearAnimDidFinish) {
						controller.OnPowerUpShowAnimKilled(this);
						DestroyGameObject();
				}
				else {
						willKill = true;
				}
		}

		void OnEnable ()
		{
				EventManager.OnGameReset += DestroyGameObject;
		}
		
		void OnDisable ()
		{
				// Stops every tween on the transform, so a disabled or destroyed object is no
				// longer driven.
				HOTween.Kill(transform);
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
