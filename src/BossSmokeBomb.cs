/*
 * Runs one smoke cloud left by a landed projectile: it lasts for a set duration, ends early if it
 * sits outside the boundary shape, and can be blown away by dragon breath. Update runs either the
 * timer branch or the dissipation branch, and Dissipate switches from the first to the second.
 * Both endings stop the particle system and enable the ParticleDestroyer, which was given the
 * completion receiver and method name in Init. Init must follow Awake, which caches the components
 * it uses.
 */
using UnityEngine;

public class BossSmokeBomb : MonoBehaviour
{
    #region Sound
    [Header("Sound")]
    public AudioClip smokeSound;
    #endregion

    #region Private Vars
    private BoundaryShape boundaryShape;
    private ParticleSystem ps;
    private ParticleDestroyer destroyer;
    private GameSoundPlayer soundPlayer;
    // Duration Vars
    private float duration;
    private float shapeCheckTime;
    private bool isTimerRunning;
    // Dragon Breath
    private bool isDissipating;
    private bool isDissipated;
    private iSlash.Direction dragonBreathDirection;
    #endregion


    #region Unity Events
    void Awake()
    {
        ps = GetComponent<ParticleSystem>();
        destroyer = GetComponent<ParticleDestroyer>();
        soundPlayer = GetComponent<GameSoundPlayer>();
    }
    #endregion

    #region Init Method
    public void Init(GameController controller, float time, float scale, GameObject onCompleteReceiver, string onCompleteMethod)
    {
        boundaryShape = controller.boundaryShape;
        duration = time;
        isTimerRunning = true;
        ps.transform.localScale = new Vector3(scale, scale, scale);
        ParticleSystem.EmissionModule emission = ps.emission;
        // Emission grows with scale: a scale of 1 gives 35 × 1.2 = 42 particles per second.
        emission.rate = 35f * (scale + 0.2f);
        destroyer.onCompleteReceiver = onCompleteReceiver;
        destroyer.onCompleteMethod = onCompleteMethod;

        soundPlayer.Play(smokeSound, 0.1f, 0.5f, 0, true);
    }
    #endregion

    #region Unity Events
    void Update()
    {
        if (isTimerRunning)
        {
            float delta = Time.deltaTime;
            shapeCheckTime += delta;
            // The boundary test runs about once a second rather than every frame. A bomb found
            // outside has its remaining time zeroed, so it ends in this same frame.
            if (shapeCheckTime >= 1f)
            {
                shapeCheckTime = 0;
                if (!boundaryShape.PointIsInside(transform.position))
                {
                    duration = 0;
                }
            }

            duration -= delta;
            if (duration <= 0)
            {
                isTimerRunning = false;
                destroyer.enabled = true;
                ps.Stop();
                soundPlayer.Stop(0.5f);
            }
        }
        else if (isDissipating)
        {
            ParticleSystem.Particle[] particles = new ParticleSystem.Particle[ps.particleCount];
            int count = ps.GetParticles(particles);
            // Each live particle gains 2 units per second of x velocity, positive for Normal wind
            // and negative otherwise.
            float dv = ((dragonBreathDirection == iSlash.Direction.Normal) ? 2f : -2f) * Time.deltaTime;
            for (int i = 0; i < count; i++)
            {
                Vector3 v = particles[i].velocity;
                v.x += dv;
                particles[i].velocity = v;
            }
            ps.SetParticles(particles, count);

            if (!isDissipated)
            {
                // Emission drops by one per frame, so a rate of 42 stops after 42 frames at any
                // frame rate.
                ps.emissionRate--;
                if (ps.emissionRate <= 0)
                {
                    isDissipated = true;
                    destroyer.enabled = true;
                    ps.Stop();
                }
            }
        }
    }
    #endregion

    #region Event Methods
    public void Dissipate(iSlash.Direction windDirection)
    {
        isDissipating = true;
        isTimerRunning = false;
        dragonBreathDirection = windDirection;
        soundPlayer.Stop(0.5f);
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
    void OnDestroy()
    {
        UnregisterEvents();
    }

    protected virtual void RegisterEvents()
    {
        // Dissipate is subscribed directly, so every bomb present when the power-up is used
        // dissipates.
        EventManager.OnDragonBreathPowerUpUsed += Dissipate;
        EventManager.OnGameReset += DestroyGameObject;
    }
    protected virtual void UnregisterEvents()
    {
        EventManager.OnDragonBreathPowerUpUsed -= Dissipate;
        EventManager.OnGameReset -= DestroyGameObject;
    }
    #endregion
}
