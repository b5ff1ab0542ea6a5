/*
 * Drives a boss whose attack throws smoke bombs onto the play area. DoAction starts attack mode,
 * which plays attackFx. When its fade-in completes, attackFx calls OnAttackModeReady by name,
 * ThrowSmoke picks a bomb count, and SmokeAttack spawns one BossSmokeAttack per chosen position.
 * Each bomb reports back through OnSmokeActionDidFinish, and the action comes back only when the
 * live count smokeCount reaches zero. A dragon-breath power-up starts a break that swaps in
 * dragonBreathBreakTime as the action time and holds off base state handling.
 */
using System.Globalization;
using System.Xml;
using UnityEngine;

public class BossSmoke : Boss
{
    #region Linked Objects
    [Header("Sounds")]
    public AudioClip soundAttack;
    [Header("Linked Objects")]
    public BossSmokeAttackFx attackFx;
    [Header("Prefabs")]
    public GameObject attackPrefab;
    #endregion

    #region Private Vars
    private BoundaryShape boundaryShape;
    // Attack
    private int[] maxSmokeCount = {1, 1, 1, 1};
    private float[] maxSmokeCountChance = {1, 1, 1, 1};
    private int smokeCount;
    // Dragon Breath
    private bool isDragonBreathBreakActive;
    private int bossStateWhenDragonBreathIsActiveted;
    private bool isTutorialModeEnabled;
    #endregion

    #region Settings
    private float smokeDuration;
    private float smokeScale;
    private float dragonBreathBreakTime;
    #endregion

    #region Init Methods
    public override void Init(LevelBossData levelBossData, GameController controller, SliceBar bossLifebar)
    {
        base.Init(levelBossData, controller, bossLifebar);

        boundaryShape = controller.boundaryShape;

        // attackFx calls this method by name through SendMessage once its fade-in ends, so
        // renaming OnAttackModeReady breaks the attack chain without any compile error.
        attackFx.onAnimAppearRecevier = gameObject;
        attackFx.onAnimAppearMethod = "OnAttackModeReady";

        // tutorial
        DataManager d = DataManager.Instance;
        // The tutorial applies only while the smoke-bomb tutorial is unfinished and the
        // dragon-breath booster is unlocked; OnTutorialComplete clears it.
        isTutorialModeEnabled = !d.IsTutorialCompleted(TutorialType.SmokeBomb) && d.IsBoosterUnlocked(BoosterType.DragonBreath);
    }
    protected override void SetSettings(LevelBossData levelBossData, BossData.BossSettings bossSettings)
    {
        base.SetSettings(levelBossData, bossSettings);
        XmlNode otherXML = bossSettings.otherXML;
        // Unknown child elements are ignored; missing ones leave the setting at 0. float.Parse
        // uses the invariant culture's decimal separator.
        foreach (XmlNode element in otherXML.ChildNodes)
        {
            string elementName = element.Name;
            if (elementName == "smokeDur")
            {
                smokeDuration = float.Parse(element.InnerText, CultureInfo.InvariantCulture);
            }
            else if (elementName == "smokeScale")
            {
                smokeScale = float.Parse(element.InnerText, CultureInfo.InvariantCulture);
            }
            else if (elementName == "dragonBreathBreak")
            {
                dragonBreathBreakTime = float.Parse(element.InnerText, CultureInfo.InvariantCulture);
            }
        }
    }
    #endregion

    #region Action
    protected override void DoAction()
    {
        StartAttackMode();
        isActionEnabled = false;
    }
    protected override float GetActionTime()
    {
        // During a dragon-breath break, the wait before the next action is dragonBreathBreakTime
        // instead of the base value.
        return !isDragonBreathBreakActive ? base.GetActionTime() : dragonBreathBreakTime;
    }
    #endregion

    #region Boss State
    protected override void OnChangeBossState()
    {
        if (!isActionEnabled) return;

        // While a break is active, base state handling waits until bossState has moved at least
        // two steps past the state recorded when the break began. With the break started at state
        // 1, state 2 gives a difference of 1 and is skipped, while state 3 gives 2 and goes
        // through.
        if (isDragonBreathBreakActive && (bossState - bossStateWhenDragonBreathIsActiveted) < 2)
        {
            return;
        }

        base.OnChangeBossState();
    }
    #endregion

    #region Smoke Attack
    private void ThrowSmoke()
    {
        int count = 1;
        // A maximum of 1 leaves nothing to choose. With a maximum of 3 and a chance of 0.4, a roll
        // under 0.4 throws 3; otherwise Random.Range(1, 4) throws 1, 2 or 3, because the int
        // overload excludes its upper bound.
        if (maxSmokeCount[bossState] > 1)
        {
            if (maxSmokeCountChance[bossState] > Random.Range(0f, 1f))
            {
                count = maxSmokeCount[bossState];
            }
            else
            {
                count = Random.Range(1, maxSmokeCount[bossState] + 1);
            }
        }

        SmokeAttack(count);

        // Action
        isActionEnabled = false;
        actionCount++;
    }
    private void SmokeAttack(int maxCount)
    {
        // The first position is always accepted. totalSmokeCount counts accepted positions, so
        // fewer than maxCount bombs are thrown when the candidates crowd the ones already placed.
        int totalSmokeCount = 1;
        Vector3[] bestPositions = new Vector3[maxCount];
        bestPositions[0] = GetBestSmokePosition();

        if (maxCount > 1)
        {
            int totalTry = 5;
            Vector3[] tryPositions = new Vector3[totalTry];
            float[] tryDistances = new float[totalTry];
            for (int i = 1; i < maxCount; i++)
            {
                for (int e = 0; e < totalTry; e++)
                {
                    tryDistances[e] = 0f;
                }
                
                float totalDistance = 0f;
                // Each of the five candidates is scored by its mean distance to the positions
                // accepted so far, and the highest score wins.
                for (int j = 0; j < totalTry; j++)
                {
                    totalDistance = 0f;
                    Vector3 tryPosition = GetBestSmokePosition();
                    for (int h = 0; h < totalSmokeCount; h++)
                    {
                        totalDistance += Vector3.Distance(tryPosition, bestPositions[h]);
                    }
                    tryDistances[j] = totalDistance / totalSmokeCount;
                    tryPositions[j] = tryPosition;
                }

                int bestTryIndex = 0;
                for (int g = 1; g < tryDistances.Length; g++)
                {
                    if (tryDistances[bestTryIndex] < tryDistances[g])
                    {
                        bestTryIndex = g;
                    }
                }
                // A winner that is 0.75 units or less from the others on average is dropped rather
                // than retried, so that slot is lost.
                if (tryDistances[bestTryIndex] > 0.75f)
                {
                    bestPositions[totalSmokeCount++] = tryPositions[bestTryIndex];
                }
            }
        }

        Vector3 startPosition = transform.position;
        startPosition.z -= 0.5f;
        for (int k = 0; k < totalSmokeCount; k++)
        {
            GameObject attack = Instantiate(attackPrefab);
            BossSmokeAttack ba = attack.GetComponent<BossSmokeAttack>();
            // Launch delays are staggered at 0.25 s, 0.75 s and 1.25 s for k = 0, 1 and 2. The
            // method name is passed down to the bomb so that each one calls OnSmokeActionDidFinish
            // here when it is done.
            ba.Init(startPosition, bestPositions[k], smokeDuration, smokeScale, (k * 0.5f) + 0.25f, gameController, gameObject, "OnSmokeActionDidFinish");
            smokeCount++;
        }

        if (isTutorialModeEnabled)
        {
            // Reset cancels this pending call by the same name.
            Invoke("StartSmokeBombTutorial", 2f);
        }

        EventManager.BossSmokeStart();
    }
    private Vector3 GetBestSmokePosition()
    {
        Bounds bounds = boundaryShape.bounds;
        Vector2 size = bounds.size;
        Vector2 center = bounds.center;
        Vector3 position = Vector3.zero;
        position.z = boundaryShape.frontZ - 0.2f;
        int totalTry = 10;
        // Up to ten random points are tried in a box half the size of the bounds, around their
        // center, stopping at the first point inside the shape. If none is inside, an eleventh
        // pass picks a point in a box 10% of the size and returns it unchecked. For bounds of 10
        // by 6, that is a 5 by 3 box, then a 1 by 0.6 box.
        for (int j = 0; j <= totalTry; j++)
        {
            float f = (j < totalTry) ? 0.5f : 0.1f;
            float w = size.x * f;
            float h = size.y * f;
            position.x = center.x - (w * 0.5f) + Random.Range(0f, w);
            position.y = center.y - (h * 0.5f) + Random.Range(0f, h);
            if (j < totalTry && boundaryShape.PointIsInside(position)) break;
        }
        return position;
    }
    private void OnSmokeActionDidFinish()
    {
        smokeCount--;
        // GetActionTime runs before the break flag is cleared, so a break that is still in force
        // gives this wait dragonBreathBreakTime.
        if (smokeCount == 0)
        {
            // Action
            isActionEnabled = true;
            actionTime = GetActionTime();

            // DragonBreath Attack
            isDragonBreathBreakActive = false;

            EventManager.BossSmokeEnd();
        }
    }
    #endregion

    #region Tutorial Method
    private void StartSmokeBombTutorial()
    {
        gameController.tutorialManager.StartTutorial(TutorialType.SmokeBomb);
    }
    #endregion

    #region Attack Mode Methods
    protected override void StartAttackMode()
    {
        base.StartAttackMode();
        bossAnimator.StartAttackMode();
        attackFx.Play();
        soundManager.Play(soundAttack);
    }
    private void OnAttackModeReady()
    {
        ThrowSmoke();
    }
    #endregion

    #region Event Methods
    protected override void OnGameStart()
    {
        base.OnGameStart();
        isActionEnabled = true;
        actionTime = GetActionTime();
    }

    protected override void Reset()
    {
        base.Reset();

        smokeCount = 0;
        attackFx.Reset();

        // tutorial
        if (isTutorialModeEnabled)
        {
            CancelInvoke("StartSmokeBombTutorial");
        }
    }

    private void OnDragonBreathPowerUpUsed(iSlash.Direction windDirection)
    {
        isDragonBreathBreakActive = true;
        // Records the state at the break's start for the two-step check in OnChangeBossState.
        bossStateWhenDragonBreathIsActiveted = bossState;

        // tutorial
        if (!isTutorialModeEnabled)
        {
            // Achievement progress is skipped while the tutorial is running.
            AchievementManager.DragonBreathUsed(false);
        }
    }

    private void OnTutorialComplete(TutorialType type)
    {
        isTutorialModeEnabled = false;
    }

    protected override void RegisterEvents()
    {
        base.RegisterEvents();
        EventManager.OnDragonBreathPowerUpUsed += OnDragonBreathPowerUpUsed;
        EventManager.OnTutorialComplete += OnTutorialComplete;
    }
    protected override void UnregisterEvents()
    {
        base.UnregisterEvents();
        EventManager.OnDragonBreathPowerUpUsed -= OnDragonBreathPowerUpUsed;
        EventManager.OnTutorialComplete -= OnTutorialComplete;
    }
    #endregion
}
