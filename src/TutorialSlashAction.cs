/*
 * Tutorial action of type Slash that describes a slash from point1 to point2. The strict flag
 * defaults to true and is only stored here, for other code to read.
 */
using UnityEngine;

public class TutorialSlashAction : TutorialAction
{
    private Vector2 _point1;
    private Vector2 _point2;
    private bool _strict = true;

    public TutorialSlashAction(Vector2 point1, Vector2 point2, bool strict = true, string assetName = null) : base(TutorialActionType.Slash, assetName)
    {
        _point1 = point1;
        _point2 = point2;
        _strict = strict;
    }

    public Vector2 point1 {
        get {
            return _point1;
        }
    }

    public Vector2 point2 {
        get {
            return _point2;
        }
    }

    public bool strict {
        get {
            return _strict;
        }
    }
}
