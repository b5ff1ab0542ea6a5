using UnityEngine;
using Ixtefen;

public class TutorialAction
{
    TutorialActionType _type;
    string _assetName;

    /// <summary>
    /// Protected, so actions are created only through subclasses.
    /// </summary>
    protected TutorialAction(TutorialActionType type, string assetName = null)
    {
        _type = type;
        _assetName = assetName;
    }

    public TutorialActionType type { get { return _type; } }
    public string assetName { get { return _assetName; } }

    public virtual void OnActionStart() { }
    public virtual void OnActionEnd() { }

    /// <summary>
    /// Values count up from 0 in declaration order; inserting a member renumbers those after it.
    /// </summary>
    public enum TutorialActionType
    {
        None,       // 0
        Slash,      // 1    AssetName: image     RawData: position and slash direction
        Bonus,      // 2    AssetName: image     RawData: bonus name
        Wait,       // 3    AssetName: image     RawData: wait time
        Point,      // 4    AssetName: image     RawData: position
        Booster     // 5    AssetName: image     RawData: booster type
    }
}
