/*
 * Tutorial asset that shows a localized ninja-mode label at a height of 20% of the orthographic
 * screen height. It fades in over one second and stays until hidden.
 */
using UnityEngine;
using Holoville.HOTween;
using TMPro;

public class TutorialNinjaModeAsset : TutorialAsset
{
    public TextMeshPro label;

    protected override void Awake()
    {
        base.Awake();

        _assetAnimShowTime = 1f;
        _assetDuration = -1f;

        label.transform.position = new Vector3(0f, Device.orthoScreenHeight * 0.2f, 0f);
        label.text = I2.Loc.LocalizationManager.GetTermTranslation("TUTORIAL/NINJA_MODE");
    }
}
