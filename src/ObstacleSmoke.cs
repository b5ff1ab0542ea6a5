/*
 * Emits a one-shot burst of grey smoke particles scattered over an obstacle's triangulated
 * polygon. The particle count scales with the shape's area.
 */
using UnityEngine;
using iSlash;

public class ObstacleSmoke : MonoBehaviour
{
		ParticleSystem ps;

		void Awake ()
		{
				ps = GetComponent <ParticleSystem>();
		}
	
		public void Play (ObstacleShape obstacleShape)
		{		
				int[] shapeTriangles;
				Vector3[] shapeVertices;
				Math.Triangulate(obstacleShape.shapePoints, out shapeVertices, out shapeTriangles);
			
				// The count is 200 per unit of area with a floor of 50. For example, an area of
				// 0.1 gives 20, which is raised to 50.
				var count = Mathf.Max(50, (int)(obstacleShape.currentArea * 200));
				for (int i = 0; i < count; i++) {
						var randomFactor = Random.Range(0f, 1.0f);
						var lifetime = Random.Range(0.75f, 1.5f);
						var particle = new ParticleSystem.Particle {position = Math.GetRandomPointInPolygon(shapeTriangles, shapeVertices),
								                        velocity = new Vector3(Random.Range(0.5f, 0.75f) * (Random.Range(0, 2) == 0 ? 2 : -1),
										Random.Range(0.5f, 0.75f) * (Random.Range(0, 2) == 0 ? 1 : -1), -2),
								                        size = Random.Range(0.15f, 0.3f),
								                        lifetime = lifetime,
								                        startLifetime = lifetime,
								                        color = new Color32((byte)(120 * randomFactor), (byte)(120 * randomFactor), (byte)(120 * randomFactor), (byte)255),
								                        rotation = Random.Range(0f, 360f)
						};
						ps.Emit(particle);
				}
		}
}
