/*
 * Fades a tutorial overlay's child sprites and TextMeshPro labels in and out with HOTween. A
 * four-state status makes Show and Hide act only from the opposite states. Show fades to full
 * alpha and, when the duration is positive, starts a tween on _animTime that acts as a timer and
 * calls Hide when it completes. The last child's fade tween drives the state change: fading in
 * ends in Visible, and fading out ends in Invisible and messages the receiver set with
 * SetCallback. Subclasses set the timing fields in Awake after the base Awake has hidden the
 * children.
 */
using System;
using UnityEngine;
using Holoville.HOTween;
using TMPro;

public class TutorialAsset : MonoBehaviour
{
    protected float _assetAnimShowTime = 1f;
    protected float _assetDuration = -1f; // when asset's duration is over, tutorial will auto hide after _assetAnimShowTime seconds. -1 is infinity.

    private Status status;
    private Tweener tween;
    private Color color = Color.white;
    private GameObject receiverObject;
    private string receiverAnimDidFinishMethodName;

    /// <summary>
    /// Acts only as a tween target, so that a tween from 0 to 1 can serve as the duration timer.
    /// </summary>
    [NonSerialized]
    public float _animTime;

    private enum Status
    {
        Invisible = 0,
        Visible = 1,
        WillInvisible = 2,
        WillVisible = 3
    }

    protected virtual void Awake()
    {
        // Makes all children transparent at once, with no tweens, and ends in the Invisible
        // status.
        UpdateAlpha(0.0f, 0f, false, true);
    }

    public void Show()
    {
        // Acts only from Invisible or WillInvisible, so a Show during a fade-out reverses it,
        // while repeated Shows are ignored.
        if (status != Status.Invisible && status != Status.WillInvisible) return;

        status = Status.WillVisible;

        UpdateAlpha(1f, _assetAnimShowTime);

        // With the default duration of -1 the asset stays until Hide is called.
        if (_assetDuration > 0f)
        {
            tween = HOTween.To(this, _assetDuration, new TweenParms().Prop("_animTime", 1f).OnComplete(OnDurationCompleted));
        }
    }

    private void OnDurationCompleted()
    {
        tween = null;
        Hide(_assetAnimShowTime);
    }

    /// <summary>
    /// time sets the fade-out length; OnDurationCompleted passes _assetAnimShowTime.
    /// </summary>
    public void Hide(float time = 1f)
    {
        if (status != Status.Visible && status != Status.WillVisible) return;

        status = Status.WillInvisible;

        // Kills any pending duration timer, so an earlier timer cannot hide the asset after it is
        // shown again.
        if (tween != null)
        {
            HOTween.Kill(tween);
            tween = null;
        }

        UpdateAlpha(0f, time);
    }

    /// <summary>
    /// Only the last child's tween carries the completion callback; all tweens share the same time,
    /// so they end together. With no children no callback runs, and the status stays at WillVisible
    /// or WillInvisible.
    /// </summary>
    private void UpdateAlpha(float alpha, float time, bool withAnimation = true, bool silence = false)
    {
        color.a = alpha;
        int childCount = transform.childCount;
        for (int i = 0; i < childCount; i++)
        {
            UnityEngine.Object toTween = null;
            Transform childTransform = transform.GetChild(i);
            Renderer renderer = childTransform.GetComponent<SpriteRenderer>();
            if (renderer != null)
            {
                if (withAnimation)
                {
                    // Tweening renderer.material animates that renderer's own material instance.
                    toTween = renderer.material;
                }
                else
                {
                    renderer.material.color = color;
                }
            }
            else
            {
                TextMeshPro label = childTransform.GetComponent<TextMeshPro>();
                if (label != null)
                {     
                    if (withAnimation)
                    {
                        toTween = label;
                    }
                    else
                    {
                        label.color = color;
                    }
                }
            }

            if (withAnimation)
            {
                var parms = new TweenParms();
                // color holds the target: white, with the requested alpha.
                parms.Prop("color", color);

                if (i == childCount - 1)
                {
                    if (alpha == 0f)
                    {
                        // The silence flag travels as a tween parameter and returns through the
                        // TweenEvent overload of OnAssetInvisible.
                        parms.OnComplete(OnAssetInvisible, new object[] { silence }); 
                    }
                    else
                    {
                        parms.OnComplete(OnAssetVisible); 
                    }
                }
                HOTween.To(toTween, time, parms);
            }
            else if (i == childCount - 1)
            {
                if (alpha == 0f)
                {
                    OnAssetInvisible(silence);
                }
                else
                {       
                    OnAssetVisible();
                }
            }
        }
    }

    public void SetCallback(GameObject receiver, string onAnimDidFinishMethodName)
    {
        receiverObject = receiver;
        receiverAnimDidFinishMethodName = onAnimDidFinishMethodName;
    }

    private void OnAssetVisible()
    {
        status = Status.Visible;
    }

    private void OnAssetInvisible(TweenEvent e)
    {
        OnAssetInvisible((bool)(e.parms[0]));
    }

    private void OnAssetInvisible(bool silence)
    {
        status = Status.Invisible;
        if (receiverObject != null && !string.IsNullOrEmpty(receiverAnimDidFinishMethodName))
        {
            // The message carries this asset as its argument.
            receiverObject.SendMessage(receiverAnimDidFinishMethodName, this);
        }
    }
}
