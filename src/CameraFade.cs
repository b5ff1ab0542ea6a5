using UnityEngine;

public class CameraFade : MonoBehaviour
{
    private Color defaultColor;

    private GUITexture guiTex;

    void Awake()
    {
        // The "blank" texture which is colored in using the FadeColor method.
        Texture2D texture = iTween.CameraTexture(Color.white);
        
        // Add a fade camera to the target gui layer.
        GameObject guiObj = iTween.CameraFadeAdd(texture);

        // Get reference to the instantiated GUITexture.
        guiTex = guiObj.GetComponent<GUITexture>();

        // Store the default color.
        defaultColor = Color.white;
        // Transparent white is the colour FadeFrom resets to before each fade.
        defaultColor.a = 0;
    }

    /// <summary>
    /// Fade current screen to an specified amount of alpha, over provided duration.
    /// </summary>
    /// <param name="amount">Amount.</param>
    /// <param name="duration">Duration.</param>
    public void FadeTo(float amount, float duration)
    {
        // Ignores time scale, so fades still run while the game is paused.
        iTween.CameraFadeTo(iTween.Hash("amount", amount, "time", duration, "ignoretimescale", true));
    }

    /// <summary>
    /// Fade current screen from provided amount of alpha, to the last alpha value, over provided time.
    /// </summary>
    /// <param name="amount">Amount.</param>
    /// <param name="duration">Duration.</param>
    public void FadeFrom(float amount, float duration)
    {
        // Resets the overlay to transparent so each fade starts from a known colour rather than a
        // previous fade's.
        guiTex.color = defaultColor;
        iTween.CameraFadeFrom(iTween.Hash("amount", amount, "time", duration, "ignoretimescale", true));
    }

    public void FadeColor(Color color)
    {
        // The blank texture colored with provided color.
        Texture2D texture = iTween.CameraTexture(color);
        // Replaces the overlay texture with one coloured by the given colour.
        iTween.CameraFadeSwap(texture);
    }
}
