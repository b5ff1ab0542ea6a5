/*
 * Tutorial action of type Booster that carries the booster type, an optional start callback, and a
 * point and circle size set through SetProperties.
 */
using UnityEngine;

public class TutorialBoosterAction : TutorialAction
{
    public delegate void OnBoosterActionStart(TutorialBoosterAction action);

    private Vector2 _point;
    /// <summary>
    /// Stays 1 until SetProperties runs.
    /// </summary>
    private float _circleSize = 1f;
    private OnBoosterActionStart onStart;
    private BoosterType _boosterType;

    public TutorialBoosterAction(BoosterType type, string assetName = null) : base(TutorialActionType.Booster, assetName)
    {
        _boosterType = type;
    }

    public TutorialBoosterAction(BoosterType type, OnBoosterActionStart onBoosterActionStart, string assetName = null) : base(TutorialActionType.Booster, assetName)
    {
        _boosterType = type;
        onStart = onBoosterActionStart;
    }

    public Vector2 point {
        get {
            return _point;
        }
    }

    public float circleSize {
        get {
            return _circleSize;
        }
    }

    public BoosterType boosterType {
        get {
            return _boosterType;
        }
    }

    /// <summary>
    /// The base start logic runs first, then the callback, which receives this action and so can
    /// call SetProperties.
    /// </summary>
    public override void OnActionStart()
    {
        base.OnActionStart();
        if (onStart != null)
        {
            onStart(this);
        }
    }

    public void SetProperties(Vector2 point, float circleSize)
    {
        _point = point;
        _circleSize = circleSize;
    }
}
