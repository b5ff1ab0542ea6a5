using UnityEngine;

/// <summary>
/// Plays the assigned clip once through SoundManager's shared instance when the component starts.
/// </summary>
public class SimpleSoundHelper : MonoBehaviour
{
    public AudioClip sound;
    void Start()
    {
        SoundManager.Instance.Play(sound, 1f);
    }
}
