/*
 * Flies one smoke projectile from the boss to its landing point and there spawns a BossSmokeBomb.
 * It hands the bomb the duration, the scale, and the completion receiver and method name it was
 * given. Its own particle systems run only during the flight, and a ParticleDestroyer is enabled
 * once it lands. A dragon-breath event heard during the flight is stored and applied to the bomb
 * when it spawns, and a game reset destroys the projectile.
 */
using UnityEngine;
using Holoville.HOTween;

public class BossSmokeAttack : MonoBehaviour
{
    #region Linked Objects
    [Header("Linked Objects")]
    public GameObject smokePrefab;
    #endregion

    #region Private Vars
    private GameController gameController;
    private GameObject animCompleteReceiver;
    private string animCompleteMethod;
    private float smokeBombScale = 1f;
    private float smokeBombDuration;
    private bool isDragonBreathUsed;
    private iSlash.Direction dragonBreathDirection;
    #endregion

    #region Init Method
    public void Init(Vector3 startPos, Vector3 endPos, float smokeDuration, float smokeScale, float attackDelay, GameController controller, GameObject onCompleteReceiver, string onCompleteMethod)
    {
        gameController = controller;
        smokeBombDuration = smokeDuration;
        smokeBombScale = smokeScale;
        animCompleteReceiver = onCompleteReceiver;
        animCompleteMethod = onCompleteMethod;
        transform.position = startPos;

        // Attack Animation
        float d = Vector3.Distance(startPos, endPos);
        // The projectile flies at 13 units per second with a 0.4 s floor: a distance of 8 takes
        // about 0.62 s, and a distance of 3 takes 0.4 s.
        float time = Mathf.Max(d / 13f, 0.4f);
        TweenParms parms = new TweenParms()
                                .Delay(attackDelay)
                                .Prop("position", endPos)
                                .Ease(EaseType.Linear)
                                .OnStart(OnAnimationStart)
                                .OnComplete(OnAnimationDidFinish);
        HOTween.To(transform, time, parms);
    }
    #endregion

    #region Attack Animation Events
    private void OnAnimationStart()
    {
        transform.GetComponent<ParticleSystem>().Play();
        // Iterating a Transform visits only its direct children, and each child must carry a
        // ParticleSystem.
        foreach (Transform child in transform)
        {
            child.GetComponent<ParticleSystem>().Play();
        }
    }
    private void OnAnimationDidFinish()
    {
        GameObject s = Instantiate(smokePrefab);
        s.transform.position = transform.position;
        BossSmokeBomb sb = s.GetComponent<BossSmokeBomb>();
        sb.Init(gameController, smokeBombDuration, smokeBombScale, animCompleteReceiver, animCompleteMethod);
        // The bomb did not exist when the event fired, so the stored wind direction is replayed to
        // it here.
        if (isDragonBreathUsed)
        {
            sb.Dissipate(dragonBreathDirection);
        }
        gameController.Shake(0.2f, 0.15f, false, UpdateType.Update);
        transform.GetComponent<ParticleSystem>().Stop();
        foreach (Transform child in transform)
        {
            child.GetComponent<ParticleSystem>().Stop();
        }
        GetComponent<ParticleDestroyer>().enabled = true;
    }
    #endregion

    #region Event Methods
    private void OnDragonBreathPowerUpUsed(iSlash.Direction windDirection)
    {
        isDragonBreathUsed = true;
        dragonBreathDirection = windDirection;
    }

    private void DestroyGameObject()
    {
        Destroy(gameObject);
    }

    void OnEnable()
    {
        RegisterEvents();
    }
    void OnDisable()
    {
        UnregisterEvents();
    }
    /// <summary>
    /// Removing a handler that is not attached has no effect on a C# event, so repeating this after
    /// OnDisable does nothing harmful.
    /// </summary>
    void OnDestroy()
    {
        UnregisterEvents();
    }

    protected virtual void RegisterEvents()
    {
        EventManager.OnDragonBreathPowerUpUsed += OnDragonBreathPowerUpUsed;
        EventManager.OnGameReset += DestroyGameObject;
    }
    protected virtual void UnregisterEvents()
    {
        EventManager.OnDragonBreathPowerUpUsed -= OnDragonBreathPowerUpUsed;
        EventManager.OnGameReset -= DestroyGameObject;
    }
    #endregion
}
