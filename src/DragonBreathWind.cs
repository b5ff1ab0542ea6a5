using System.Collections;
using UnityEngine;
using iSlash;

/// <summary>
/// The dragon breath's gust across the screen. The prefab blows to the right (Normal); for Reverse
/// it is turned round. It blows for duration plus the die-out delay, then its particles stop and it
/// goes once they have faded.
/// </summary>
public class DragonBreathWind : MonoBehaviour
{
	public float duration = 1.5f;
	public float fadeOutTime = 1.5f;
	public AudioClip sound;

	public void Init(Direction direction, float dieOutDelay)
	{
		if (direction == Direction.Reverse)
		{
			transform.rotation = Quaternion.Euler(0f, 180f, 0f);
		}

		SoundManager.Instance.Play(sound);
		StartCoroutine(DieOut(duration + dieOutDelay));
	}

	private IEnumerator DieOut(float delay)
	{
		yield return new WaitForSeconds(delay);

		foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>())
		{
			particles.Stop();
		}

		yield return new WaitForSeconds(fadeOutTime);

		Destroy(gameObject);
	}
}
