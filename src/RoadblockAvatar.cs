/*
 * Extends the player avatar with a check mark that is shown on Init and hidden on Clear, after the
 * base behaviour runs.
 */
using UnityEngine;

public class RoadblockAvatar : PlayerAvatar
{
    [Header("Roadblock Avatar Objects")]
    public GameObject check;

    public override void Init(string facebookId, int width, int height)
    {
        base.Init(facebookId, width, height);
        check.SetActive(true);
    }

    public override void Clear()
    {
        base.Clear();
        check.SetActive(false);
    }
}
