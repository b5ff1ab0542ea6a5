/*
 * A HUD timer that fills a circular progress mesh over a given duration in unscaled time and
 * reports back to PowerUpController by method name through SendMessage. It reports the
 * end-callback when it finishes, and the interrupted-callback when it is stopped or destroyed
 * while still running. Its status moves from Stopped to Playing in Start, can go to Paused and
 * back, and ends in Finished or Stopped.
 */
using UnityEngine;

public class PowerUpHudTimer : PowerUpHudIcon {

    private enum PowerUpTimerStatus {
        Stopped,
        Playing,
        Paused,
        Finished
    }

    private PowerUpTimerStatus status;
    
    private float time;
    private float duration;
    private string onTimerEndMethod;
    private string onTimerInterruptedMethod;

    private bool playQuickAppearAnimation;
    
    [SerializeField]
    private BuildCircleMesh progress;

    private Animator animator;

    public void Init(string timerName, float timerDuration, Sprite iconSprite, PowerUpController powerUpController, 
        string timerEndMehtod, string timerInterruptedMethod, bool quickAppearAnimation) {

        Init(timerName, iconSprite, powerUpController);

        duration = timerDuration;
        onTimerEndMethod = timerEndMehtod;
        onTimerInterruptedMethod = timerInterruptedMethod;
        playQuickAppearAnimation = quickAppearAnimation;
    }

    public override Vector3 size {
        get {
            float diameter = progress.innerRadius + progress.circleWidth;
            return new Vector3(diameter, diameter, 1);
        }
    }

    void Awake () {
        animator = GetComponent<Animator>();
    }

    void Start () {
        // The timer counts from zero here, so time spent before Start does not count toward its
        // duration.
        StarTimer();
        animator.SetTrigger(playQuickAppearAnimation? "QuickAppear": "Appear");
    }

    void Update () {
        if (status == PowerUpTimerStatus.Playing) {
            // Unscaled time keeps the countdown at real-time speed even when Time.timeScale is
            // changed.
            time += Time.unscaledDeltaTime;
            
            // Clamps at the end so the arc closes fully. For example, a duration of 3 at time 1.5
            // gives an endAngle of 180, and the finish gives 360.
            if (time >= duration) {
                time = duration;
                OnTimerDidFinished();
            }

            progress.endAngle = (time / duration) * 360;
        }
    }

    public void StarTimer() {
        status = PowerUpTimerStatus.Playing;
        time = 0;
    }

    public void PauseTimer() {
        status = PowerUpTimerStatus.Paused;
    }

    public void ResumeTimer() {
        // Only a paused timer resumes, so a resume event cannot restart a stopped or finished one.
        if (status != PowerUpTimerStatus.Paused) {
            return;
        }

        status = PowerUpTimerStatus.Playing;
    }

    public void StopTimer() {
        // Only a running or paused timer can be stopped, which keeps the interrupted callback from
        // firing after completion.
        if (status == PowerUpTimerStatus.Playing || status == PowerUpTimerStatus.Paused) {
            status = PowerUpTimerStatus.Stopped;
            animator.SetTrigger("Disappear");

            if (onTimerInterruptedMethod != null) {
                controller.SendMessage(onTimerInterruptedMethod, this);
            }
        }
    }

    void OnTimerDidFinished() {
        status = PowerUpTimerStatus.Finished;
        animator.SetTrigger("Disappear");

        if (onTimerEndMethod != null) {
            // SendMessage finds the method by name on the controller's GameObject, including
            // private handlers.
            controller.SendMessage(onTimerEndMethod, this);
        }
    }

    public void OnDisapearAnimDidFinish() {
        controller.RemoveTimer(this);
    }

    public override void DestroyGameObject() {
        // A timer destroyed while still running or paused reports an interruption, so the owner's
        // bonus or booster state is still cleared.
        if (status != PowerUpTimerStatus.Finished && status != PowerUpTimerStatus.Stopped && _isActive && onTimerInterruptedMethod != null) {
            controller.SendMessage(onTimerInterruptedMethod, this);
        }
        base.DestroyGameObject();
    }
}
