/*
 * Drives a boss that restores pieces already cut from the boundary shape and heals by the area
 * they add back. Init turns on the shape's history so that removed pieces can be restored.
 * DoAction first starts attack mode once the shape reports that a piece is ready. attackFx then
 * calls OnAttackModeReady by name after its fade-in, which restores the first piece, and later
 * actions each restore another. A player slice above a small threshold, or healing that leaves no
 * history, stops attack mode.
 */
using System.Xml;
using UnityEngine;

public class BossTime : Boss
{
    #region Linked Objects
    [Header("Sounds")]
    public AudioClip soundAttackVoice;
    public AudioClip soundShapePiece;
    public AudioClip soundAttackLoop;
    [Header("Linked Objects")]
    public BossTimeAttackFx attackFx;
    #endregion

    private float minSlicePercent = 0.002f;
    #region Private Vars
    private BoundaryShape boundaryShape;
    private GameSoundPlayer soundPlayer;
    private float originalShapeArea;
    private bool isAttackMode;
    private bool isWatingStartAttackAnim;
    #endregion
    #region Settings
    private float comboDelay;
    #endregion
    #region Volume Controller Settings
    [System.NonSerialized]
    public float _audioVolume = 1f;
    #endregion

    #region Unity Events
    protected override void Awake()
    {
        base.Awake();

        soundPlayer = GetComponent<GameSoundPlayer>();
    }
    #endregion


    #region Init Methods
    public override void Init(LevelBossData levelBossData, GameController controller, SliceBar bossLifebar)
    {
        base.Init(levelBossData, controller, bossLifebar);

        boundaryShape = controller.boundaryShape;
        boundaryShape.EnableHistory();
        originalShapeArea = boundaryShape.originalArea;

        attackFx.onAnimAppearRecevier = gameObject;
        attackFx.onAnimAppearMethod = "OnAttackModeReady";
    }

    protected override void SetSettings(LevelBossData levelBossData, BossData.BossSettings bossSettings)
    {
        base.SetSettings(levelBossData, bossSettings);
        XmlNode otherXML = bossSettings.otherXML;
        foreach (XmlNode element in otherXML.ChildNodes)
        {
            if (element.Name == "comboDelay")
            {
                comboDelay = float.Parse(element.InnerText, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
    #endregion


    #region Action Methods
    protected override void DoAction()
    {
        // Nothing happens while the attack effect is still fading in.
        if (isWatingStartAttackAnim) return;

        if (!isAttackMode)
        {
            // Start Attack Mode
            if (boundaryShape.IsReadyForGetBackPiece())
            {
                isWatingStartAttackAnim = true;
                StartAttackMode();
            }
        }
        else
        {
            GetBackRemovedPiece();
        }
    }
    private void GetBackRemovedPiece()
    {
        float previousArea = boundaryShape.currentArea;

        bool isGetBackSuccess = boundaryShape.GetBackRemovedPiece();
        if (isGetBackSuccess)
        {
            actionCount++;

            // Healing is the restored share of the original area, scaled by bossBoosterPower.
            // Going from 80 to 90 of an original 200 gives 0.05 times that power.
            float extraArea = (boundaryShape.currentArea - previousArea) / originalShapeArea;
            Heal(extraArea * gameController.bossBoosterPower);

            // actionTime is set to comboDelay, the value read in SetSettings, instead of the value
            // GetActionTime returns.
            actionTime = comboDelay;

            soundManager.Play(soundShapePiece);
        }
    }
    #endregion

    #region Event Methods
    protected override void OnGameStart()
    {
        base.OnGameStart();
        // Actions stay off until the first slice enables them in OnShapeSliced.
        isActionEnabled = false;
        isWatingStartAttackAnim = false;
    }

    protected override void Reset()
    {
        base.Reset();

        attackFx.Reset();
        soundPlayer.Stop(0);
    }
    protected override void OnShapeSliced(float slicePercentage)
    {
        // A slice larger than minSlicePercent (0.002), or any slice while actions are off, resets
        // the action time and ends attack mode. A smaller slice keeps attack mode but raises
        // actionTime to at least 0.2, so 0.05 becomes 0.2.
        if (!isActionEnabled || slicePercentage > minSlicePercent)
        {
            actionTime = GetActionTime();
            StopAttackMode();
        }
        else if (actionTime < 0.2f)
        {
            actionTime = 0.2f;
        }

        isActionEnabled = true;
    }
    protected override void OnChangeBossHitPoint(float change)
    {
        // Once healing has used up the shape's history, there is nothing left to restore, so
        // actions stop and attack mode ends after a 1 s delay.
        if (change > 0f && boundaryShape.isHistoryEmpty())
        {
            isActionEnabled = false;
            StopAttackMode(1f);
        }
    }
    #endregion

    #region Attack Mode Methods
    protected override void StartAttackMode()
    {
        if (isAttackMode) return;
        base.StartAttackMode();
        isAttackMode = true;
        bossAnimator.StartAttackMode(false);
        attackFx.Play();
        soundManager.Play(soundAttackVoice);

        soundPlayer.Play(soundAttackLoop, 1f, 0f, 0f, true);
    }
    protected void StopAttackMode(float delay = 0)
    {
        if (!isAttackMode) return;
        isAttackMode = false;
        isWatingStartAttackAnim = false;
        bossAnimator.StopAttackMode();
        attackFx.Stop(delay);

        soundPlayer.Stop(0.75f, delay);
    }
    private void OnAttackModeReady()
    {
        GetBackRemovedPiece();
        // The flag is cleared after the first restore so that DoAction can go on to the next ones.
        isWatingStartAttackAnim = false;
    }
    #endregion
}
