/*
 * Shows the time boss's attack effect. Play starts every ring animation and fades the background
 * sprite in, then calls a named method on a receiver through SendMessage when the fade-in
 * completes. There is no fixed sequence: the effect stays up until Stop fades it out after an
 * optional delay and then deactivates the object. Reset hides it at once.
 */
using Holoville.HOTween;
using UnityEngine;

public class BossTimeAttackFx : MonoBehaviour
{
    #region Linked Objects
    [Header("Linked Objects")]
    public RingAnimation[] rings;
    public SpriteRenderer bg;
    #endregion

    #region Private Vars
    private Color bgColor = new Color(0.427f, 0.964f, 0.243f, 0);
    private bool isPlaying;
    #endregion

    #region Others
    [System.NonSerialized]
    public GameObject onAnimAppearRecevier;
    [System.NonSerialized]
    public string onAnimAppearMethod;
    #endregion


    #region Play - Proccess
    public void Play()
    {
        if (isPlaying) return;
        isPlaying = true;
        gameObject.SetActive(true);

        foreach (RingAnimation ring in rings)
        {
            ring.Play();
        }

        // Kills any fade still running on bg, such as the fade-out from an earlier Stop, so that
        // its completion, which deactivates the object, does not follow this Play.
        Holoville.HOTween.HOTween.Kill(bg);
        bgColor.a = 0f;
        bg.color = bgColor;
        bgColor.a = 0.6f;
        Holoville.HOTween.HOTween.To(bg, 0.5f, new TweenParms().Prop("color", bgColor)
                                                              .OnComplete(OnAnimAppear));
    }
    private void OnAnimAppear()
    {
        if (onAnimAppearRecevier != null && onAnimAppearMethod != null)
        {
            onAnimAppearRecevier.SendMessage(onAnimAppearMethod);
        }
    }
    public void Stop(float delay)
    {
        if (!isPlaying) return;
        isPlaying = false;

        foreach (RingAnimation ring in rings)
        {
            ring.Stop();
        }

        bgColor.a = 0f;
        // Alpha fades to 0 over 0.75 s after the delay, and only then is the object deactivated.
        Holoville.HOTween.HOTween.To(bg, 0.75f, new TweenParms().Delay(delay)
                                                                .Prop("color", bgColor)
                                                                .OnComplete(OnHideAnimDidFinish));
    }
    private void OnHideAnimDidFinish()
    {
        gameObject.SetActive(false);
    }
    #endregion

    #region Reset
    public void Reset()
    {
        if (!isPlaying) return;
        isPlaying = false;

        foreach (RingAnimation ring in rings)
        {
            ring.Disable();
        }

        Holoville.HOTween.HOTween.Kill(bg);
        gameObject.SetActive(false);
    }
    #endregion
}
