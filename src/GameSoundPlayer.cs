using System.Collections;
using UnityEngine;

/// <summary>
/// Plays one sound on the object's own AudioSource (a looping sound of a boss attack or a smoke
/// cloud), with a fade in and out and a delay, on game time. It is muted while sound is off.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class GameSoundPlayer : MonoBehaviour
{
	private AudioSource source;

	void Awake()
	{
		source = GetComponent<AudioSource>();
		source.playOnAwake = false;
		source.mute = !DataManager.Instance.isSoundEnabled;
	}

	public void Play(AudioClip clip, float volume, float fadeInTime, float delay, bool loop)
	{
		StopAllCoroutines();
		source.clip = clip;
		source.loop = loop;
		StartCoroutine(PlaySound(volume, fadeInTime, delay));
	}

	public void Stop(float fadeOutTime, float delay = 0f)
	{
		StopAllCoroutines();
		StartCoroutine(StopSound(fadeOutTime, delay));
	}

	private IEnumerator PlaySound(float volume, float fadeInTime, float delay)
	{
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}

		source.volume = fadeInTime > 0f ? 0f : volume;
		source.Play();

		yield return StartCoroutine(Fade(volume, fadeInTime));
	}

	private IEnumerator StopSound(float fadeOutTime, float delay)
	{
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}

		yield return StartCoroutine(Fade(0f, fadeOutTime));
		source.Stop();
	}

	private IEnumerator Fade(float volume, float time)
	{
		if (time <= 0f)
		{
			source.volume = volume;
			yield break;
		}

		float speed = Mathf.Abs(volume - source.volume) / time;

		while (source.volume != volume)
		{
			source.volume = Mathf.MoveTowards(source.volume, volume, speed * Time.deltaTime);
			yield return null;
		}
	}

	private void OnSoundStatusChanged(bool enabled)
	{
		source.mute = !enabled;
	}

	void OnEnable()
	{
		EventManager.OnSoundStatusChanged += OnSoundStatusChanged;
	}

	void OnDisable()
	{
		EventManager.OnSoundStatusChanged -= OnSoundStatusChanged;
	}

	void OnDestroy()
	{
		EventManager.OnSoundStatusChanged -= OnSoundStatusChanged;
	}
}
