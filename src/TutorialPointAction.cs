/*
 * Tutorial action of type Point that holds a target point and a circle size. They are given either
 * directly or later through SetProperties, for example from the start callback run in
 * OnActionStart.
 */
using UnityEngine;

public class TutorialPointAction : TutorialAction
{
    public delegate void OnPointActionStart(TutorialPointAction action);

    private Vector2 _point;
    /// <summary>
    /// Stays 1 when the action is built with only a callback, until SetProperties runs.
    /// </summary>
    private float _circleSize = 1f;
    private OnPointActionStart onStart;

    public TutorialPointAction(Vector2 point, float circleSize, string assetName = null) : base(TutorialActionType.Point, assetName)
    {
        _point = point;
        _circleSize = circleSize;
    }

    public TutorialPointAction(OnPointActionStart onPointActionStart, string assetName = null) : base(TutorialActionType.Point, assetName)
    {
        onStart = onPointActionStart;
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

    /// <summary>
    /// The base start logic runs before the callback.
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
