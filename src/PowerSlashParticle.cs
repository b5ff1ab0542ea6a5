/*
 * Draws a trail of flame and smoke particles along the path this object's transform moves while it
 * is shown. Show activates the object and turns off ParticleDestroyer. Update emits along each
 * segment between the last and current positions whenever x or y changed. Hide either deactivates
 * the object at once when both systems are empty, or enables ParticleDestroyer so the remaining
 * particles finish first.
 */
using UnityEngine;

public class PowerSlashParticle : MonoBehaviour
{
		ParticleSystem ps1;

		ParticleSystem ps2;

		bool isVisible;

		Vector3 lastPos = Vector3.zero;

		Color32 flameColor = new Color32(255, 255, 255, 255);

		Color32 smokeColor1 = new Color32(134, 135, 135, 255);

		Color32 smokeColor2 = new Color32(96, 96, 96, 75);

		ParticleDestroyer particleDestroyer;
	
		void Awake ()
		{
				ps1 = GetComponent <ParticleSystem>();
				// The smoke system sits on the first child, so the object needs at least one
				// child.
				ps2 = transform.GetChild(0).GetComponent <ParticleSystem>();
				particleDestroyer = GetComponent <ParticleDestroyer>();
		}

		void Update ()
		{
				if (!isVisible)
						return;
				var pos = transform.position;
				// Only x and y are compared, so movement along z alone draws nothing.
				if (pos.x != lastPos.x || pos.y != lastPos.y) {
						Draw(lastPos, pos);
						lastPos = pos;
				}
		}

		public void Show ()
		{
				if (isVisible) {
						return;
				}
				isVisible = true;
				gameObject.SetActive(true);
				particleDestroyer.enabled = false;
				// Resetting lastPos keeps the first segment from joining the spot where the trail
				// was last hidden.
				lastPos = transform.position;
		}

		public void Hide ()
		{
				if (!isVisible) {
						return;
				}
				isVisible = false;
				if (ps1.particleCount == 0 &&
				    ps2.particleCount == 0) {
						gameObject.SetActive(false);
				}
				else {
						particleDestroyer.enabled = true;
				}
		}

		public void Draw (Vector3 point1, Vector3 point2)
		{
				var distance = Vector3.Distance(point1, point2);
				// Fifteen flame particles per unit of distance, at least 5. A distance of 0.2
				// gives 3, which is raised to 5. Smoke below uses 5 per unit, at least 2.
				var ps1Count = Mathf.Max(5, (int)(distance * 15));
				for (var i = 0; i < ps1Count; i++) {
						var particle = new ParticleSystem.Particle {
								color = flameColor,
								startLifetime = 0.5f,
								position = Vector3.Lerp(point1, point2, (float)i / ps1Count),
								rotation = Random.Range(0f, 360f),
								size = Random.Range(0.9f, 1.2f),
								lifetime = 0.5f
						};
						ps1.Emit(particle);
				}
				var ps2Count = Mathf.Max(2, (int)(distance * 5));
				for (var i = 0; i < ps2Count; i++) {
						ps2.Emit(Vector3.Lerp(point1, point2, (float)i / ps2Count), 
					Vector3.zero, Random.Range(0.8f, 1f), 0.8f, 
					Color32.Lerp(smokeColor1, smokeColor2, Random.Range(0, 1f)));
				}
		}
}
