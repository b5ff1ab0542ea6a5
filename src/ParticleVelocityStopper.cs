/*
 * Each frame, after Update, scales every live particle's velocity by velocityBreak and pulls any
 * particle that is not rising downward.
 */
using UnityEngine;

public class ParticleVelocityStopper : MonoBehaviour
{

		/// <summary>
		/// Multiplier applied once per frame, so damping depends on frame rate. A speed of 1 drops
		/// to about 0.59 after five frames.
		/// </summary>
		public float velocityBreak = 0.9f;

		ParticleSystem particleSystem;

		ParticleSystem.Particle [] particles;

		int particleCount;

		void Awake ()
		{
				particleSystem = GetComponent <ParticleSystem>();
		}

		void LateUpdate ()
		{
				// One spare slot beyond the current count; SetParticles writes back only the
				// particleCount particles read.
				particles = new ParticleSystem.Particle[particleSystem.particleCount + 1];

				particleCount = particleSystem.GetParticles(particles);

				var i = 0;
				var dT = Time.deltaTime;
				for (; i < particleCount; i++) {
						var v = particles[i].velocity * velocityBreak;
						// Vertical speed below 0.001 (falling, still or barely rising) loses
						// another 2 units per second.
						if (v.y < 0.001f) {
								v.y -= 2 * dT;	
						}
						particles[i].velocity = v;
				}
				
				particleSystem.SetParticles(particles, particleCount);
		}	
}
