/*
 * Drives the boss sprite rig and its Animator from health percentages sent by Boss. Hit and Heal
 * turn each percentage into a state from 0 to 3 that selects head, eye and attack sprites. Hits
 * that arrive during an attack are queued, and the latest one is replayed when the attack ends.
 * When the boss is idle and not attacking, Update counts down to a random eye animation. The
 * parameterless handlers swap sprites and set the follow-up state, and Reset clears every trigger
 * so a new game starts from the idle head.
 */
using System.Collections.Generic;
using UnityEngine;

public class BossAnimator : MonoBehaviour
{
    enum IdleAnimationType
    {
        None,
        EyesClose,
        EyesLeft,
        EyesRight
    }

    enum BaseAnimationType
    {
        Idle,
        Hit,
        Dead
    }

    const int maxState = 3;

    int state;
    float nextIdleAnimTime;
    bool isAttackMode;

    BaseAnimationType baseAnimType;
    IdleAnimationType idleAnimType;
    IdleAnimationType nextIdleAnimType;

    Animator animator;

    float lastHitPointPercent = 1f;
    /// <summary>
    /// Health percentages of hits received while attacking, kept for replay after the attack.
    /// </summary>
    List<float> hitList = new List<float>(4);

    #region Public Variables

    [Header("Spirtes")]
    public Sprite body;
    public Sprite [] hits;
    public Sprite [] heads;
    public Sprite [] eyesClosed;
    public Sprite [] eyesLeft;
    public Sprite [] eyesRight;
    public Sprite [] attacks;

    [Header("Linked Objects")]
    public SpriteRenderer headRenderer;
    public SpriteRenderer eyesRenderer;
    public SpriteRenderer bodyRenderer;
    public GameSoundManager soundManager;

    #endregion

    #region MonoBehaviour

    void Awake ()
    {
        animator = GetComponent<Animator>();
        bodyRenderer.sprite = body;
        headRenderer.sprite = heads[0];
    }

    void Start ()
    {
        SetNextIdleAnimation();
    }
	
	void Update ()
    {
        if (!isAttackMode)
        {
            if (baseAnimType == BaseAnimationType.Idle && idleAnimType == IdleAnimationType.None)
            {
                // Counts down only while idle with no eye animation running, so hits and attacks
                // pause it.
                nextIdleAnimTime -= Time.deltaTime;
                if (nextIdleAnimTime < 0f)
                    PlayRandomIdleAnim();
            }
        }
	}

    void PlayRandomIdleAnim()
    {
        idleAnimType = nextIdleAnimType;

        if (idleAnimType == IdleAnimationType.EyesClose)
        {
            eyesRenderer.sprite = eyesClosed[state];
            animator.SetTrigger("Close");
        }
        else if (idleAnimType == IdleAnimationType.EyesLeft)
        {
            eyesRenderer.sprite = eyesLeft[state];
            animator.SetTrigger("Look");
        }
        else if (idleAnimType == IdleAnimationType.EyesRight)
        {
            eyesRenderer.sprite = eyesRight[state];
            animator.SetTrigger("Look");
        }
    }

    #endregion

    #region Public Methods

    public void Hit(float hitPointPercent)
    {
        if (baseAnimType == BaseAnimationType.Dead)
            return;

        if (isAttackMode)
        {
            hitList.Add(hitPointPercent);
            return;
        }

        ResetIdleAnimation();

        // Dividing by a third maps 1.0 to 0, 0.5 to 1, 0.3 to 2 and 0 to 3; only 3 and above
        // counts as dead.
        float newState = (1f - hitPointPercent) / 0.33333334f;
        state = (int)newState;

        if (state < maxState)
        {
            baseAnimType = BaseAnimationType.Hit;
        }
        else
        {
            baseAnimType = BaseAnimationType.Dead;
            animator.SetBool("Death", true);
        }

        // Drop relative to the new percentage: going from 0.6 to 0.45 gives 0.33 and a big hit,
        // while 0.6 to 0.55 gives 0.09 and a normal one.
        string hitAnim = (((lastHitPointPercent - hitPointPercent) / hitPointPercent > 0.2f) ? "Hit Big" : "Hit");
        // Integer Random.Range excludes its maximum, so the suffix is 1 or 2, matching the
        // triggers cleared in Reset.
        animator.SetTrigger(hitAnim + " " + Random.Range(1, 3));
        lastHitPointPercent = hitPointPercent;
    }

    public void Heal(float healPercent)
    {
        if (baseAnimType == BaseAnimationType.Dead)
            return;

        ResetIdleAnimation();

        float newState = (1f - healPercent) / 0.33333334f;
        state = (int)newState;

        // Heal sets the head sprite directly and uses the attack face while attacking.
        headRenderer.sprite = (isAttackMode ? attacks[state] : heads[state]);
    }

    public void StartAttackMode(bool once = false)
    {
        if (isAttackMode || baseAnimType == BaseAnimationType.Dead)
            return;

        isAttackMode = true;

        animator.SetTrigger(once ? "Attack Once" : "Attack Start");
    }

    public void StopAttackMode()
    {
        if (!isAttackMode)
            return;

        // Only fires the end trigger; isAttackMode is cleared later in OnAttackAnimDidFinish.
        animator.SetTrigger("Attack End");
    }

    #region Events

    void OnChangeHitSprite()
    {
        // Hit sprites cap at index maxState - 1, so the dead state 3 reuses the sprite of state 2.
        headRenderer.sprite = hits[Mathf.Min(state, maxState - 1)];

        if (soundManager != null)
        {
            if (baseAnimType == BaseAnimationType.Hit)
                soundManager.PlayBossHitSound();
            else if (baseAnimType == BaseAnimationType.Dead)
                soundManager.PlayBossDefeatSound();            
        }
    }

    void OnBackHeadSprite()
    {
        headRenderer.sprite = heads[state];
    }

    void OnAttackFaceSprite()
    {
        headRenderer.sprite = attacks[state];
    }

    void OnAttackAnimDidFinish()
    {
        // The flag is cleared first so the replayed Hit below plays instead of being queued again.
        isAttackMode = false;
        if (baseAnimType != BaseAnimationType.Dead)
        {
            if (hitList.Count == 0)
                SetNextIdleAnimation();
            else
            {
                // Only the most recent queued hit is replayed. It already holds the latest health,
                // and the older entries are dropped.
                int lastIndex = hitList.Count - 1;
                Hit(hitList[lastIndex]);
                hitList.Clear();
            }
        }
    }

    void OnHitAnimationStart()
    {
    }

    void OnHitAnimationDidFinish()
    {
        if (baseAnimType == BaseAnimationType.Dead)
            return;
        SetNextIdleAnimation();
    }

    void OnIdleAnimationDidFinish()
    {
        // Random.Range(0, 2) yields 0 or 1, so after a closed-eye animation another closing is
        // scheduled right away half the time, instead of a random pick.
        if (idleAnimType == IdleAnimationType.EyesClose
            && Random.Range(0, 2) == 1) // 0-1
        {
            baseAnimType = BaseAnimationType.Idle;
            nextIdleAnimTime = Random.Range(0.5f, 0.1f);
            nextIdleAnimType = IdleAnimationType.EyesClose;
        }
        else
        {
            SetNextIdleAnimation();
        }
        // Cleared after scheduling so Update resumes its countdown.
        idleAnimType = IdleAnimationType.None;
    }

    #endregion

    #endregion

    #region Private Methods

    void SetNextIdleAnimation()
    {
        baseAnimType = BaseAnimationType.Idle;
        nextIdleAnimTime = Random.Range(0.5f, 1.5f);
        // A range from 1 up to the number of names, exclusive, gives 1 to 3 and never None.
        nextIdleAnimType = (IdleAnimationType)Random.Range(1, System.Enum.GetNames(typeof(IdleAnimationType)).Length);
    }

    public void Reset()
    {
        state = 0;
        lastHitPointPercent = 1f;
        isAttackMode = false;
        hitList.Clear();

        // Clears every trigger the class sets, so a trigger left pending from the last game cannot
        // fire after the restart.
        animator.ResetTrigger("Look");
        animator.ResetTrigger("Close");
        animator.ResetTrigger("Hit 1");
        animator.ResetTrigger("Hit 2");
        animator.ResetTrigger("Hit Big 1");
        animator.ResetTrigger("Hit Big 2");
        animator.ResetTrigger("Reset Idle");
        animator.ResetTrigger("Reset Base");
        animator.ResetTrigger("Reset Star");
        animator.ResetTrigger("Attack Start");
        animator.ResetTrigger("Attack End");
        animator.ResetTrigger("Attack Once");
        animator.SetBool("Death", false);

        ResetIdleAnimation();
        ResetBaseAnimation();
        SetNextIdleAnimation();

        headRenderer.sprite = heads[0];
    }

    void ResetIdleAnimation()
    {
        if (idleAnimType == IdleAnimationType.None)
            return;
        animator.SetTrigger("Reset Idle");
        idleAnimType = IdleAnimationType.None;
    }

    void ResetBaseAnimation()
    {
        if (baseAnimType == BaseAnimationType.Dead)
        {
            // Leaving the dead pose also needs the Death flag cleared before the base reset.
            animator.SetBool("Death", false);
            animator.SetTrigger("Reset Star");
        }

        animator.SetTrigger("Reset Base");
        baseAnimType = BaseAnimationType.Idle;
    }

    #endregion
}
