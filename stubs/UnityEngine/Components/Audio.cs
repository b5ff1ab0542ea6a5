// Stands in for UnityEngine.AudioClip and UnityEngine.AudioSource: a source holds its clip and settings and
// knows whether it is playing (until Stop, or until a non-looping clip's length has passed). No sound is made.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public AudioClip() { }
		public float length { get; set; }
	}

	public class AudioSource : Behaviour
	{
		bool _playing;
		float _start;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;

		public bool isPlaying
		{
			get
			{
				if (_playing && !loop && (clip == null || Time.unscaledTime - _start >= clip.length)) _playing = false;
				return _playing;
			}
		}

		public void Play() { _playing = true; _start = Time.unscaledTime; }
		public void Stop() { _playing = false; }
		public void Pause() { _playing = false; }
		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}
}
