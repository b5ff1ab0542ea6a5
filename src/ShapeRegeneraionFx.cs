/*
 * Activates itself and emits two lines of yellow-green particles between two points. A dense,
 * still line goes on its own system, and a sparser, drifting line goes on its first child. Counts
 * scale with distance with a minimum of 5. About 2% of the slots at each end are skipped, so the
 * ends stay bare.
 */
using UnityEngine;

public class ShapeRegeneraionFx : MonoBehaviour
{

		ParticleSystem ps1;

		ParticleSystem ps2;

		Color32 c11 = new Color32(247, 255, 0, 185);

		Color32 c12 = new Color32(136, 255, 0, 255);

		Color32 c21 = new Color32(247, 255, 0, 125);

		Color32 c22 = new Color32(136, 255, 0, 125);

		void Awake ()
		{
				ps1 = GetComponent <ParticleSystem>();
				ps2 = transform.GetChild(0).GetComponent <ParticleSystem>();
		}

		public void Play (Vector3 point1, Vector3 point2)
		{
				gameObject.SetActive(true);
			
				var distance = Vector3.Distance(point1, point2);
			
				var count1 = Mathf.Max(5, (int)(distance * 30));
				// For example, a distance of 2 gives a count of 60 and a skip of 1, so i runs from
				// 1 to 58 and emits 58 particles. When the count is 5, the skip is 0.
				var skip1 = (int)(count1 * 0.02f);
				for (var i = skip1; i < count1 - skip1; i++) {
						ps1.Emit(Vector3.Lerp(point1, point2, (float)i / count1), Vector3.zero,
			                 Random.Range(0.05f, 0.1f), 
			                 Random.Range(0.3f, 0.6f), 
			                 Color32.Lerp(c11, c12, Random.Range(0, 1f)));
				}
			
				var count2 = Mathf.Max(5, (int)(distance * 20));
				var skip2 = (int)(count2 * 0.02f);
				for (var i = skip2; i < count2 - skip2; i++) {
						// The drifting line's particles get a random xy speed of up to 0.25 each
						// way and no z speed.
						ps2.Emit(Vector3.Lerp(point1, point2, (float)i / count2),
			                 new Vector3(Random.Range(-0.25f, 0.25f), Random.Range(-0.25f, 0.25f), 0), 
			                 Random.Range(0.1f, 0.3f), 
			                 Random.Range(0.75f, 1.5f), 
			                 Color32.Lerp(c21, c22, Random.Range(0, 1f)));
				}
		}
}
