/*
 * Tutorial asset with a localized power-slash label fixed at world height 4.7. It fades in over
 * one second and stays until hidden.
 */
using UnityEngine;
using Holoville.HOTween;
using TMPro;

public class TutorialPowerSlashAsset : TutorialAsset
{
    public TextMeshPro label;

    protected override void Awake()
    {
        base.Awake();

        _assetAnimShowTime = 1f;
        _assetDuration = -1f;

        label.transform.position = new Vector3(0f, 4.7f, 0f);
        label.text = I2.Loc.LocalizationManager.GetTermTranslation("TUTORIAL/POWER_SLASH");
    }
}
