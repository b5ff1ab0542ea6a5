using UnityEngine;

/// <summary>
/// Each frame damps particle velocity and pulls slow or falling particles downwards.
/// </summary>
public class ParticleVelocityStopper : MonoBehaviour
{

		public float velocityBreak = 0.9f;

		ParticleSystem particleSystem;

		ParticleSystem.Particle [] p;

		int l;

		void Awake ()
		{
				particleSystem = GetComponent <ParticleSystem>();
		}

		void LateUpdate ()
		{
				// One spare slot beyond the current count; SetParticles writes back only the l
				// particles read.
				p = new ParticleSystem.Particle[particleSystem.particleCount + 1];

				l = particleSystem.GetParticles(p);

				var i = 0;
				var dT = Time.deltaTime;
				for (; i < l; i++) {
						// The damping applies per frame, so its strength depends on frame rate.
						var v = p[i].velocity * velocityBreak;
						// Applies once upward speed drops below 0.001, so it also keeps
						// accelerating particles that are already falling.
						if (v.y < 0.001f) {
								v.y -= 2 * dT;	
						}
						p[i].velocity = v;
				}
				
				particleSystem.SetParticles(p, l);
		}	
}
