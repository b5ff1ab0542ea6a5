/*
 * Plays the smoke boss's attack effect: the particle system starts and a background sprite fades
 * in, holds, then fades out, chained in one HOTween sequence. When the fade-in completes,
 * OnAnimAppear calls a named method on a receiver through SendMessage. When the whole sequence
 * ends, OnAnimDidFinish clears isPlaying and deactivates this GameObject. Reset stops a running
 * effect and kills the sequence, so neither callback fires.
 */
using Holoville.HOTween;
using UnityEngine;

public class BossSmokeAttackFx : MonoBehaviour
{
    #region Linked Objects
    [Header("Linked Objects")]
    public ParticleSystem particle;
    public SpriteRenderer bg;
    #endregion

    #region Private Vars
    private Color bgColor = new Color(0.294f, 0.294f, 0.294f, 0);
    private bool isPlaying;
    private Sequence bgSeq;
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
        // A Play during a running effect is ignored, so the receiver gets only one callback per
        // run.
        if (isPlaying) return;
        isPlaying = true;
        gameObject.SetActive(true);

        particle.Play();

        // Color is a struct, so each Prop call keeps the alpha set just before it: 0 to start, 0.6
        // when shown, 0 when hidden. One run lasts 0.3 s in, 2 s hold and 0.5 s out, 2.8 s in all.
        bgColor.a = 0f;
        bg.color = bgColor;
        bgColor.a = 0.6f;
        Tweener showBg = HOTween.To(bg, 0.3f, new TweenParms().Prop("color", bgColor)
                                                              .OnComplete(OnAnimAppear));
        bgColor.a = 0f;
        Tweener hideBg = HOTween.To(bg, 0.5f, new TweenParms().Prop("color", bgColor));
        bgSeq = new Sequence(new SequenceParms()
                                .OnComplete(OnAnimDidFinish));
        bgSeq.Append(showBg);
        bgSeq.AppendInterval(2f);
        bgSeq.Append(hideBg);
        bgSeq.Play();
    }
    private void OnAnimAppear()
    {
        if (onAnimAppearRecevier != null && onAnimAppearMethod != null)
        {
            onAnimAppearRecevier.SendMessage(onAnimAppearMethod);
        }
    }
    private void OnAnimDidFinish()
    {
        isPlaying = false;
        gameObject.SetActive(false);
    }
    #endregion

    #region HOTween Kill Methods
    private void KillTweens()
    {
        if (bgSeq != null)
        {
            HOTween.Kill(bgSeq);
            bgSeq = null;
        }
    }
    #endregion

    #region Reset & Unity Events
    public void Reset()
    {
        if (!isPlaying) return;
        isPlaying = false;
        particle.Stop();
        KillTweens();
        gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        KillTweens();
    }
    #endregion
}
