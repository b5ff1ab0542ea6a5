/*
 * Plays one-shot clips through the AudioSource on the same GameObject, finding each clip by name
 * in an inspector-filled array. The static Instance points to whichever SoundManager most recently
 * ran Awake. The on/off state starts from DataManager's saved setting and then follows
 * EventManager.OnSoundStatusChanged while the component is enabled.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour {

    [System.Serializable]
    public struct SoundItem{
        public string name;
        public AudioClip sound;
    }

    #region public variables

    public SoundItem[] sounds;

    #endregion

    #region protected variables

    /// <summary>
    /// Fetched in Awake with GetComponent, so an AudioSource must be on the same GameObject.
    /// </summary>
    protected AudioSource source;

    #endregion

    #region private variables

    private static SoundManager _instance;

    #endregion

    #region protected variables

    protected bool isEnabled = true;

    #endregion

    #region properties

    public static SoundManager Instance {
        get {
            return _instance;
        }
    }

    #endregion

    #region public methods

    /// <summary>
    /// An unknown name resolves to a null clip, which the overload below ignores.
    /// </summary>
    public void Play(string name, float volume = 1.0f){

        if (!isEnabled) return;

        Play (GetSound (name), volume);
    }

    public void Play(AudioClip audio, float volume = 1.0f){

        if (!isEnabled || audio == null) return;

        source.PlayOneShot (audio, volume);
    }

    public AudioClip GetSound(string name) {

        // Linear search where the first matching name wins.
        foreach (SoundItem item in sounds) {
            if (item.name == name) {
                return item.sound;
            }
        }

        return null;
    }

    #endregion

    #region handler methods

    private void OnSoundStatusChanged(bool enabled) {
        
        isEnabled = enabled;
    }

    #endregion

    #region unity methods

    void Awake ()
    {
        _instance = this;

        source = GetComponent<AudioSource>();
        isEnabled = DataManager.Instance.isSoundEnabled;
    }

    /// <summary>
    /// Subscribed only while enabled, so status changes made while disabled are not seen.
    /// Unsubscribing in both OnDisable and OnDestroy is harmless because removing a handler that is
    /// not attached does nothing.
    /// </summary>
    void OnEnable() { EventManager.OnSoundStatusChanged += OnSoundStatusChanged; }

    void OnDisable () { UnregisterEvents (); }

    void OnDestroy () { UnregisterEvents (); }

    #endregion

    #region private methods

    private void UnregisterEvents() {
        EventManager.OnSoundStatusChanged -= OnSoundStatusChanged;
    }

    #endregion
}
