/*
 * Sets a localized "coming soon" label and starts endless yoyo tweens on each cloud. Each cloud
 * pulses in scale and drifts sideways, with random durations and amounts so the clouds move out of
 * step.
 */
using Holoville.HOTween;
using I2.Loc;
using TMPro;
using UnityEngine;

public class MapEnd : MonoBehaviour
{
    [Header("Linked Objects")]
    public TextMeshPro label;
    public Transform[] clouds;

    void Awake()
    {
        label.text = LocalizationManager.GetTermTranslation("MAP/NEW_LEVELS_COMING_SOON");

        foreach (Transform cloud in clouds)
        {
            SetCloudAnimation(cloud);
        }
    }

    private void SetCloudAnimation(Transform cloud)
    {
        // Scale swells to 1 to 1.075 times its start value. The horizontal drift below is at most
        // 0.15 units either way.
        HOTween.To(cloud, Random.Range(2.0f, 4.0f),
            new TweenParms().
                Prop("localScale", cloud.localScale * Random.Range(1.0f, 1.075f)).
                Loops(-1, LoopType.Yoyo));

        Vector3 cloudLocalPosition = cloud.localPosition;
        cloudLocalPosition.x += Random.Range(-0.15f, 0.15f);

        HOTween.To(cloud, Random.Range(3.0f, 5.0f),
            new TweenParms().
                Prop("localPosition", cloudLocalPosition).
                Loops(-1, LoopType.Yoyo));
    }
}
