/*
 * Plays one background music track at a time through a persistent singleton's AudioSource. Clips
 * are picked by name from an inspector-set list, and the volume can optionally be faded with
 * HOTween. The first instance to wake becomes the singleton and survives scene loads, while later
 * copies destroy their own GameObject. playingMusicName records the requested track even while
 * music is disabled, so the OnMusicStatusChanged event can later start or stop that track without
 * a new Play call.
 */
using UnityEngine;

public class MusicManager : MonoBehaviour {

    [System.Serializable]
    public struct MusicItem {
        public string name;
        public AudioClip sound;
    }

    // Sington
    private static MusicManager _instance;
    public static MusicManager Instance {
        get {
            return _instance;
        }
    }

    /// <summary>
    /// Init reads DataManager.Instance, so DataManager must be available before this Awake runs.
    /// </summary>
    private void Awake() {
        if (_instance == null) {
            _instance = this;
            Init();

        } else {
            Destroy(this.gameObject);
        }
    }

	private void Init() {
        DontDestroyOnLoad(transform.gameObject);

        source = GetComponent<AudioSource>();
        defaultVolume = source.volume;

        isEnabled = DataManager.Instance.isMusicEnabled;
	}

    public MusicItem[] musics;

    private AudioSource source;
    private bool isEnabled = true;

    private float defaultVolume;
    private string playingMusicName;

    public void Play(string name, float volume = -1f, float fadeInDuration = 0) {
        // A request for the track already recorded returns early, so a repeated call neither
        // restarts the track nor changes its volume.
        if (name == null || playingMusicName == name) {
            return;
        }

        // The name is recorded before the clip lookup, so it is kept even when no clip matches.
        playingMusicName = name;

        AudioClip clip = GetMusic(name);
        if (clip == null) {
            return;
        }

        // Any running tween on the source is killed first, so an earlier fade-out cannot complete
        // and stop the new clip.
        Holoville.HOTween.HOTween.Kill(source);
        source.clip = clip;

        // -1 is the sentinel for the volume captured in Init. For example, Play("x") uses
        // defaultVolume, while Play("x", 0.5f) uses 0.5.
        float targetVolume = (volume == -1f) ? defaultVolume : volume;

        // While music is disabled, the clip and volume are prepared but not played;
        // OnMusicStatusChanged(true) later calls Play on the source.
        if (!isEnabled) {
            source.volume = targetVolume;
            return;
        }

        if (fadeInDuration == 0) {
            source.volume = targetVolume;
            source.Play();
        } else {
            // Starting at 0 and tweening up produces the fade-in: with fadeInDuration 2, the
            // volume rises from 0 to the target over 2 seconds.
            source.volume = 0f;
            source.Play();
            Holoville.HOTween.HOTween.To(source, fadeInDuration, new Holoville.HOTween.TweenParms().Prop("volume", targetVolume));
        }
    }

    public void Stop(float fadeOutDuration = 0) {
        if (playingMusicName == null) {
            return;
        }

        // Nothing is playing while music is disabled, so only the recorded name is cleared.
        if (!isEnabled) {
            playingMusicName = null;
            return;
        }

        if (fadeOutDuration == 0) {
            source.Stop();
            playingMusicName = null;
        } else {
            // The name stays set until the fade ends. The volume is left at 0 afterwards, and the
            // next Play sets it again.
            Holoville.HOTween.HOTween.To(source, fadeOutDuration, new Holoville.HOTween.TweenParms().Prop("volume", 0).OnComplete(OnFadeOutDidFinish));
        }
    }
    
    private void OnFadeOutDidFinish() {
        source.Stop();
        playingMusicName = null;
    }

    private AudioClip GetMusic(string name) {
        foreach (MusicItem item in musics) {
            if (item.name == name) {
                return item.sound;
            }
        }

        return null;
    }

    /// <summary>
    /// The source is touched only when a track is recorded; the flag is stored last in every case.
    /// </summary>
    private void OnMusicStatusChanged(bool enabled) {
        if (enabled && playingMusicName != null) {
            source.Play();
        } else if (!enabled && playingMusicName != null) {
            source.Stop();
        }

        isEnabled = enabled;
    }

    private void OnEnable() {
        EventManager.OnMusicStatusChanged += OnMusicStatusChanged;
    }
    
    /// <summary>
    /// Detaching happens in both OnDisable and OnDestroy; removing a handler that is not attached
    /// does nothing.
    /// </summary>
    private void OnDisable() {
        UnregisterEvents();
    }

    private void OnDestroy() {
        UnregisterEvents();
    }

    private void UnregisterEvents() {
        EventManager.OnMusicStatusChanged -= OnMusicStatusChanged;
    }
}
