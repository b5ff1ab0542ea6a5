/*
 * Tutorial action of type Wait that stores a duration for other code; nothing here counts it down.
 */
using UnityEngine;

public class TutorialWaitAction : TutorialAction
{
    private float _duration;

    public TutorialWaitAction(float duration, string assetName = null) : base(TutorialActionType.Wait, assetName)
    {
        _duration = duration;
    }

    public float duration {
        get {
            return _duration;
        }
    }
}
