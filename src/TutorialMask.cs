/*
 * Builds a tutorial mask. A dedicated camera renders into a half-resolution RenderTexture, which
 * the mask layer's material receives as _Mask. Tweening that camera's background alpha sets the
 * overlay's strength, and a circle sprite shrinks from beyond screen size down to the requested
 * size. Init must run before Show. Hide fades back to an opaque background and then destroys the
 * object.
 */
using UnityEngine;
using Holoville.HOTween;

public class TutorialMask : MonoBehaviour
{
    private float backgroundAlpha;
    private Vector2 circlePosition;
    private float circleSize;

    [Header("Linked Objects")]        
    public Camera maskCamera;
    public Transform maskLayer;
    public Transform circle;

    public void Init(Camera renderCamera, float aBackgrounAlpha, Vector2 aCirclePosition, float aCircleSize)
    {
        backgroundAlpha = aBackgrounAlpha;
        circlePosition = aCirclePosition;
        circleSize = aCircleSize;

        // Half the screen size in each dimension, with a 16-bit depth buffer; each Init call
        // creates a new texture.
        RenderTexture targetTexture = new RenderTexture(Screen.width/2, Screen.height/2, 16);
        maskCamera.orthographicSize = renderCamera.orthographicSize;
        maskCamera.targetTexture = targetTexture;
        maskCamera.backgroundColor = new Color(0f, 0f, 0f, 1f);

        Material maskMaterial = maskLayer.GetComponent<Renderer>().material;
        maskMaterial.SetTexture("_Mask", targetTexture);
        // Scales the layer to the orthographic screen size in world units, so it covers the whole
        // view.
        maskLayer.localScale = new Vector3(Device.orthoScreenWidth, Device.orthoScreenHeight, 1);

        // The circle stays hidden until Show.
        circle.gameObject.SetActive(false);
    }

    public void Show(float time = 0.25f)
    {
        if (maskCamera == null) return;

        // The stored alpha is inverted: a backgroundAlpha of 0.75 makes the camera clear to alpha
        // 0.25.
        if (time > 0)
        {
            HOTween.To(maskCamera, time, new TweenParms().IntId(iSlash.Config.tweenIdGame).Prop("backgroundColor", new Color(0f, 0f, 0f, 1f - backgroundAlpha)).OnComplete(OnMaskShowAnimDidFinish));
        }
        else
        {
            maskCamera.backgroundColor = new Color(0f, 0f, 0f, 1f - backgroundAlpha);
        }

        ShowCircle(circlePosition, circleSize);
    }

    private void ShowCircle(Vector3 circleToPosition, float circleToSize)
    {
        float cameraWidth = Device.orthoScreenWidth;
        float cameraHeight = Device.orthoScreenHeight;

        Sprite sprite = circle.GetComponent<SpriteRenderer>().sprite;
        Texture2D tex = sprite.texture;

        // Divides the larger texture side by 100 to get a size in world units; a 256-pixel texture
        // gives 2.56.
        float spriteSize = Mathf.Max(tex.width, tex.height)/100f;
        // Scale at which the sprite spans the larger screen side, then enlarged by 25%; with a 10
        // by 6 screen and a 2.56 sprite that is max(3.91, 2.34) × 1.25 ≈ 4.88.
        float scale = Mathf.Max(cameraWidth / spriteSize, cameraHeight / spriteSize);

        scale *= 1.25f;

        circle.localScale = new Vector3(scale, scale, 1);
        circle.gameObject.SetActive(true);

        float time = 0.4f;

        // Two parallel 0.4 s tweens shrink and move the circle; a size of 1.75 with a 2.56 sprite
        // ends at a scale of about 0.68.
        HOTween.To(circle, time, new TweenParms().IntId(iSlash.Config.tweenIdGame).Prop("localScale", new Vector3(circleToSize/spriteSize, circleToSize/spriteSize, 1)).Ease(EaseType.EaseOutSine));
        HOTween.To(circle, time, new TweenParms().IntId(iSlash.Config.tweenIdGame).Prop("localPosition", circleToPosition).Ease(EaseType.EaseOutSine));
    }

    private void OnMaskShowAnimDidFinish()
    {
        
    }

    public void Hide(float time = 0.2f)
    {
        if (maskCamera == null) return;

        if (time > 0)
        {
            HOTween.To(maskCamera, time, new TweenParms().IntId(iSlash.Config.tweenIdGame).Prop("backgroundColor", new Color(0f, 0f, 0f, 1f)).OnComplete(OnMaskHideAnimDidFinish));
        }
        else
        {
            // With no fade time the mask is destroyed at once.
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// The TweenEvent argument is not used; the object is destroyed once the background has faded
    /// back to opaque.
    /// </summary>
    private void OnMaskHideAnimDidFinish(TweenEvent e)
    {
        Destroy(gameObject);
    }
}
