/*
 * Tutorial action of type Bonus that stores which bonus type it concerns, with an optional asset
 * name.
 */
using UnityEngine;

public class TutorialBonusAction : TutorialAction
{
    private BonusType _bonusType;

    public TutorialBonusAction(BonusType type, string assetName = null) : base(TutorialActionType.Bonus, assetName)
    {
        _bonusType = type;
    }

    public BonusType bonusType {
        get {
            return _bonusType;
        }
    }
}
