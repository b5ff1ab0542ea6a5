/*
 * Map avatar tied to a level and level mode, whose frame and picture stay hidden from Init until a
 * profile picture is set, with the picture requested at 40 by 40 through the base class.
 */
using UnityEngine;

public class MapPlayerAvatar : PlayerAvatar
{
    private int _level;
    public int level { get { return _level; } }

    private LevelMode _levelMode;
    public LevelMode levelMode { get { return _levelMode; } }

    public SpriteRenderer frameRenderer;

    protected override void Awake()
    {
        base.Awake();
    }

    public void Init(int level, LevelMode levelMode, string facebookId)
    {
        _level = level;
        _levelMode = levelMode;

        // Hidden before base.Init so that the arriving picture is what reveals it.
        SetVisible(false);
        base.Init(facebookId, 40, 40);
    }

    protected override void SetProfilePicture(Sprite sprite)
    {
        SetVisible(true);
        base.SetProfilePicture(sprite);
    }

    private void SetVisible(bool visible)
    {
        frameRenderer.gameObject.SetActive(visible);
        picRenderer.gameObject.SetActive(visible);
    }
}
