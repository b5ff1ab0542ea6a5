/*
 * Tutorial asset with a localized label for reaching the knot, placed at 20% of the orthographic
 * screen height. It fades in over one second and stays until hidden.
 */
using UnityEngine;
using Holoville.HOTween;
using TMPro;

public class TutorialSlashPointAsset : TutorialAsset
{
    public TextMeshPro label;

    protected override void Awake()
    {
        base.Awake();

        _assetAnimShowTime = 1f;
        _assetDuration = -1f;

        label.transform.position = new Vector3(0f, Device.orthoScreenHeight * 0.2f, 0f);
        label.text = I2.Loc.LocalizationManager.GetTermTranslation("TUTORIAL/REACH_THE_KNOT");
    }
}
