/*
 * Scales this object once at wake so a sprite of the given pixel size, at 100 pixels per unit,
 * covers the orthographic view, then disables the component.
 */
using UnityEngine;

public class Background : MonoBehaviour
{    
    public Vector2 size = new Vector2(692f, 1024f);

    public float scaleFactor = 1f;

    void Awake()
    {
        // Scale to fit ortho view
        float ratio = (size.x / 100f) / Device.orthoScreenWidth;    // 692 pixels / 100 = 6.92 unity unit
        float ratioY = (size.y / 100f) / Device.orthoScreenHeight;  // 1024 pixels / 100 = 10.24 unity unit
        
        // The smaller ratio gives the larger scale, so both axes stay covered.
        float localScale = (ratio < ratioY) ? (1f / ratio) : (1f / ratioY);
        localScale *= scaleFactor;

        transform.localScale = new Vector3(localScale, localScale, localScale);

		enabled = false;
    }
}
