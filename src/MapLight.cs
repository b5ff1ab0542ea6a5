/*
 * Fades a map light's sprite in and out and makes it flicker while shown. The sprite starts fully
 * transparent. Show tweens alpha to 1 and then starts flickering. Hide stops flickering, tweens
 * alpha to 0 and deactivates the object. Update runs the flicker as three countdowns checked in
 * order: start delay, pause between bursts, and gap between single flicks. One shared color value
 * is used both as the tween target and as the flicker color.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class MapLight : MonoBehaviour
{
    private SpriteRenderer spriteRenderer;
    /// <summary>
    /// Alpha starts at 0, so the light is invisible until Show runs.
    /// </summary>
    private Color color = new Color(1, 1, 1, 0);
    private bool isFlicking;
    private int flickCount;
    private float flickStartDelay;
    private float delayBetweenFlicks;
    private float delayBetweenFlick;

    [Header("Settings")]
    public bool isFlickEnabled = true;
    public float minFlickStartDelay;
    public float maxFlickStartDelay = 5;
    public int minFlickCount = 5;
    public int maxFlickCount = 10;
    public float minAlpha = 0.75f;
    public float maxAlpha = 1;
    public float minDelayBetweenFlicks = 10;
    public float maxDelayBetweenFlicks = 30;
    public float minDelayBetweenFlick = 0.1f;
    public float maxDelayBetweenFlick = 0.15f;

    void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        spriteRenderer.color = color;
    }

    // MARK: - Public

    public void Show(bool withAnimation, float delay = 0)
    {
        gameObject.SetActive(true);
        // Killing tweens on the renderer cancels a running Hide fade, so its completion callback
        // won't deactivate the object after Show.
        HOTween.Kill(spriteRenderer);
        isFlicking = false;
        // Alpha must be set to 1 before the tween reads this.color as its target.
        this.color.a = 1;

        if (withAnimation)
        {
            HOTween.To(spriteRenderer, 1,
                new TweenParms().
                    Delay(delay).
                    Prop("color", this.color).
                    OnComplete(OnShowAnimDidFinish));
        }
        else
        {
            spriteRenderer.color = this.color;
            OnShowAnimDidFinish();
        }
    }

    private void OnShowAnimDidFinish()
    {
        // Flickering begins only after the fade-in ends, so a fade never fights the flicker over
        // the color.
        if (isFlickEnabled)
        {
            StartFlick();
        }
    }

    public void Hide(bool withAnimation, float delay = 0)
    {
        StopFlick();
        // StopFlick runs first, so Update can't overwrite the fading color with a flicker alpha.
        this.color.a = 0;

        if (withAnimation)
        {
            HOTween.To(spriteRenderer, 1,
                new TweenParms().
                    Delay(delay).
                    Prop("color", this.color).
                    OnComplete(OnHideAnimDidFinish));
        }
        else
        {
            spriteRenderer.color = this.color;
            OnHideAnimDidFinish();
        }
    }

    private void OnHideAnimDidFinish()
    {
        gameObject.SetActive(false);
    }

    // MARK: - Flick

    private void StartFlick()
    {
        isFlicking = true;
        // Random.Range with ints excludes the upper bound, so the defaults give 5 to 9.
        flickCount = Random.Range(minFlickCount, maxFlickCount);
        flickStartDelay = Random.Range(minFlickStartDelay, maxFlickStartDelay);
        // The first burst waits for both the start delay and one pause between bursts.
        delayBetweenFlicks = Random.Range(minDelayBetweenFlicks, maxDelayBetweenFlicks);
    }

    private void StopFlick()
    {
        isFlicking = false;
    }


    void Update()
    {
        if (!isFlicking)
            return;

        float deltaTime = Time.deltaTime;

        // start delay
        if (flickStartDelay > 0)
        {
            flickStartDelay -= deltaTime;
            return;
        }

        // delay between flicks
        if (delayBetweenFlicks > 0)
        {
            delayBetweenFlicks -= deltaTime;
            return;
        }

        // delay between flick
        if (delayBetweenFlick > 0)
        {
            delayBetweenFlick -= deltaTime;
            return;
        }

        // Each step uses one count. A count of 3 gives two random-alpha flicks, each held 0.1 to
        // 0.15 s, then a step that restores alpha 1 and draws a new pause and count. So N gives
        // N-1 dimmed flicks per burst.
        flickCount -= 1;
        if (flickCount > 0)
        {
            color.a = Random.Range(minAlpha, maxAlpha);
            delayBetweenFlick = Random.Range(minDelayBetweenFlick, maxDelayBetweenFlick);
        }
        else
        {
            color.a = 1;
            delayBetweenFlicks = Random.Range(minDelayBetweenFlicks, maxDelayBetweenFlicks);
            flickCount = Random.Range(minFlickCount, maxFlickCount);
        }

        spriteRenderer.color = color;
    }
}
