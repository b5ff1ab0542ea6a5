/*
 * Plays a one-shot attack effect: the particle system starts and a background sprite fades in,
 * holds, then fades out, all chained in one HOTween sequence. When the fade-in completes,
 * OnAnimAppear calls a method by name on a receiver object through SendMessage. When the whole
 * sequence ends, OnAnimDidFinish clears isPlaying and deactivates this GameObject. Reset cuts a
 * running effect short and kills the sequence, so neither callback fires.
 */
using Holoville.HOTween;
using UnityEngine;

public class BossIronAttackFx : MonoBehaviour
{
    #region Linked Objects
    [Header("Linked Objects")]
    public ParticleSystem particle;
    public SpriteRenderer bg;
    #endregion

    #region Private Vars
    private Color bgColor = new Color(0.149f, 0.972f, 1f, 0);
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
        // when shown, 0 when hidden. One run lasts 0.5 s in, 1 s hold and 0.5 s out, 2 s in all.
        bgColor.a = 0f;
        bg.color = bgColor;
        bgColor.a = 0.6f;
        Tweener showBg = HOTween.To(bg, 0.5f, new TweenParms().Prop("color", bgColor)
                                                              .OnComplete(OnAnimAppear));
        bgColor.a = 0f;
        Tweener hideBg = HOTween.To(bg, 0.5f, new TweenParms().Prop("color", bgColor));
        bgSeq = new Sequence(new SequenceParms()
                                .OnComplete(OnAnimDidFinish));
        bgSeq.Append(showBg);
        bgSeq.AppendInterval(1f);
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
