using UnityEngine;

/// <summary>
/// Flames over a burning obstacle: the particle systems under this object, spread over the
/// obstacle's size.
/// </summary>
public class FireObstacleAnimation : MonoBehaviour
{
	private ParticleSystem[] particles;
	private float stopTime = -1;

	public void Init(ObstacleShape obstacleShape)
	{
		particles = GetComponentsInChildren<ParticleSystem>();
		Bounds bounds = obstacleShape.meshFilter.sharedMesh.bounds;
		transform.localPosition = new Vector3(bounds.center.x, bounds.center.y, 0);
		transform.localScale = new Vector3(Mathf.Max(bounds.size.x, 0.01f), Mathf.Max(bounds.size.y, 0.01f), 1);
		gameObject.SetActive(false);
	}

	public void Play()
	{
		stopTime = -1;
		gameObject.SetActive(true);
		foreach (ParticleSystem particle in particles)
		{
			particle.Play();
		}
	}

	/// <summary>
	/// Stops emitting; the flames left die out and the object is hidden after time seconds.
	/// </summary>
	public void Stop(float time)
	{
		foreach (ParticleSystem particle in particles)
		{
			particle.Stop();
		}
		stopTime = time;
	}

	void Update()
	{
		if (stopTime < 0)
		{
			return;
		}

		stopTime -= Time.deltaTime;
		if (stopTime < 0)
		{
			gameObject.SetActive(false);
		}
	}
}
