/*
 * Plays a short three-step burst of particles that fills an obstacle's polygon. Init triangulates
 * the shape and sets an area factor that scales every count. Update then fires each step once its
 * start time has passed. Each step emits electricity on this object's own system and sparkle and
 * glow on the two linked systems. After the last step, playback stops and the ParticleDestroyer on
 * this object is enabled to clean up. Init sets up the shape data that every emission reads, so it
 * has to run before the first step fires.
 */
using UnityEngine;
using iSlash;

public class ObstacleElectricity : MonoBehaviour
{
		[Header("Linked Objects")]
		public ParticleSystem sparkle;

		public ParticleSystem glow;

		/// <summary>
		/// Base counts per step, indexed by step. A step past an array's end emits none of that
		/// kind, so the third step emits only electricity, because sparkle and glow have two
		/// entries each.
		/// </summary>
		int[] electricityCount = new int[3] {
				20,
				20,
				10
		};

		int[] glowCount = new int[2] {
				40,
				30
		};

		int[] sparkleCount = new int[2] {
				30,
				20
		};

		/// <summary>
		/// Start time of each step in seconds. Step 0 fires on the first frame with any elapsed
		/// time, because 0 &lt; animTime.
		/// </summary>
		float[] stepTimes = new float[3] {
				0.0f,
				0.15f,
				0.3f
		};

		/// <summary>
		/// Index of the last step that fired. Init sets it to -1 so stepTimes[step + 1] reads the
		/// first start time.
		/// </summary>
		int step;

		float animTime;

		int[] shapeTriangles;

		Vector3[] shapeVertices;

		float shapeAreaFactor;

		ParticleSystem electricity;

		ParticleDestroyer destoryer;

		bool isPlaying = true;

		Color32 sparkleColor1 = new Color32(94, 255, 255, 255);

		Color32 sparkleColor2 = new Color32(255, 255, 255, 55);

		Color32 glowColor1 = new Color32(0, 205, 255, 185);

		Color32 glowColor2 = new Color32(37, 255, 255, 55);

		void Awake ()
		{
				electricity = GetComponent <ParticleSystem>();
				destoryer = GetComponent <ParticleDestroyer>();
		}

		public void Init (ObstacleShape obstacleShape)
		{
				Math.Triangulate(obstacleShape.shapePoints, out shapeVertices, out shapeTriangles);
				// The area is doubled. For example, an area of 0.5 gives a factor of 1, so the
				// first step emits 20 electricity, 30 sparkle and 40 glow particles.
				shapeAreaFactor = obstacleShape.currentArea * 2;
				animTime = 0;
				step = -1;
				isPlaying = true;
		}

		void Update ()
		{
				if (!isPlaying) {
						return;
				}
			
				animTime += Time.deltaTime;

				// At most one step fires per frame, even when a long frame passes several start
				// times.
				if (stepTimes[step + 1] < animTime) {
						step++;

						if (step < electricityCount.Length) {
								EmitElectiricty((int)(shapeAreaFactor * electricityCount[step]));
						}
						if (step < sparkleCount.Length) {
								EmitSparkle((int)(shapeAreaFactor * sparkleCount[step]));
						}
						if (step < glowCount.Length) {
								EmitGlow((int)(shapeAreaFactor * glowCount[step]));
						}
						// Playback stops at the last step, so stepTimes[step + 1] is never read
						// past the array's end.
						if (step == stepTimes.Length - 1) {
								OnAnimationDidFinish();
						}
				}
		}

		void OnAnimationDidFinish ()
		{
				isPlaying = false;
				// Enabling ParticleDestroyer starts its polling, which removes this object once no
				// particles are left alive.
				destoryer.enabled = true;
		}

		void EmitElectiricty (int count)
		{
				for (int i = 0; i < count; i++) {
						// X and y speeds are 0.05 to 0.1 with a random sign, and z is always
						// negative.
						electricity.Emit(Math.GetRandomPointInPolygon(shapeTriangles, shapeVertices),
			                new Vector3(Random.Range(0.05f, 0.1f) * (Random.Range(0, 2) == 0 ? 1 : -1),
			                            Random.Range(0.05f, 0.1f) * (Random.Range(0, 2) == 0 ? 1 : -1), 
			                            -Random.Range(0.05f, 0.1f)),
			                Random.Range(0.25f, 1.0f),
			                Random.Range(0.5f, 1f),
			                new Color32(83, 255, 255, 255)
						);
				}
				// This Emit overload takes no rotation, so rotation is randomized afterwards. This
				// pass re-randomizes every live particle, older ones included, not only the batch
				// just emitted.
				ParticleSystem.Particle[] ps = new ParticleSystem.Particle[electricity.particleCount];
				int l = electricity.GetParticles(ps);
				for (int i = 0; i < l; i++) {
						ps [i].rotation = Random.Range(0f, 360f);
				}
				electricity.SetParticles(ps, l);
		}

		void EmitSparkle (int count)
		{
				for (int i = 0; i < count; i++) {
						// t goes from 0 toward 1 across the batch, so colours fade from
						// sparkleColor1 toward sparkleColor2 in emission order.
						var t = (float)i / count;
						sparkle.Emit(Math.GetRandomPointInPolygon(shapeTriangles, shapeVertices),
			                new Vector3(Random.Range(0.1f, 0.5f) * (Random.Range(0, 2) == 0 ? 1 : -1),
			                            Random.Range(0.1f, 0.5f) * (Random.Range(0, 2) == 0 ? 1 : -1), 
			                            -Random.Range(0.1f, 1.0f)),
			                Random.Range(0.05f, 0.2f),
			                Random.Range(1f, 2.5f),
			                Color32.Lerp(sparkleColor1, sparkleColor2, t)
						);
				}
		}

		void EmitGlow (int count)
		{
				for (int i = 0; i < count; i++) {
						// Same emission-order fade as the sparkle batch, here between the two glow
						// colours. Velocity components may be zero here.
						var t = (float)i / count;
						glow.Emit(Math.GetRandomPointInPolygon(shapeTriangles, shapeVertices),
			                new Vector3(Random.Range(0.0f, 0.3f) * (Random.Range(0, 2) == 0 ? 1 : -1),
			                            Random.Range(0.0f, 0.3f) * (Random.Range(0, 2) == 0 ? 1 : -1), 
			                            -Random.Range(0.0f, 0.3f)),
			                Random.Range(0.25f, 0.5f),
			                Random.Range(1, 2f),
			                Color32.Lerp(glowColor1, glowColor2, t)
						);
				}
		}

		void DestroyGameObject ()
		{
				Destroy(gameObject);
		}
}
