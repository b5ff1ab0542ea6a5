/*
 * A HUD counter icon that shows a number, capped on screen at "+9", and triggers Increase or
 * Decrease animations when the number changes while the counter is visible. It removes itself from
 * PowerUpController when it disappears, either at once when hidden or after its Disappear
 * animation plays.
 */
using UnityEngine;
using Ixtefen;
using TMPro;

public class PowerUpHudCounter : PowerUpHudIcon {

    private int _count;
    public int count {
        get { return _count; }
        set { SetCount(value, true); }
    }

    public BuildCircleMesh circle;

    [SerializeField]
    private TextMeshPro label;

    private Animator animator;

    private bool playQuickAppearAnimation;

    public void Init(string counterName, int count, Sprite iconSprite, PowerUpController powerUpController, bool quickAppearAnimation) {
        Init(counterName, iconSprite, powerUpController);
        playQuickAppearAnimation = quickAppearAnimation;
        SetCount(count, false);
    }

    /// <summary>
    /// The circle mesh width is used as the size for HUD slot spacing.
    /// </summary>
    public override Vector3 size {
        get {
            float diameter = circle.innerRadius + circle.circleWidth;
            return new Vector3(diameter, diameter, 1);
        }
    }

    void Awake () {
        animator = GetComponent<Animator>();
    }

    void Start () {
        animator.SetTrigger(playQuickAppearAnimation? "QuickAppear": "Appear");
    }

    /// <summary>
    /// A value equal to the current one does nothing. Animations play only if requested and the
    /// object is active; for example, 3 to 2 triggers Decrease, and 12 is shown as "+9".
    /// </summary>
    void SetCount(int newCount, bool withAnimation) {

        if (newCount == count) {
            return;
        }

        if (withAnimation && gameObject.activeSelf) {
            if (newCount > _count) {
                animator.SetTrigger("Increase");
            } else {
                animator.SetTrigger("Decrease");
            }
        }
        
        _count = newCount;
        label.text = (_count > 9)? "+9": _count.ToString();
        Utils.FitTextToWidth(label, 0.21f);
    }

    /// <summary>
    /// Runs only once, because _isActive is cleared. A hidden counter is removed at once because
    /// its Disappear animation would not play.
    /// </summary>
    public void Disapear() {
        if (!_isActive) {
            return;
        }

        if (gameObject.activeSelf) {
            animator.SetTrigger("Disappear");
        } else {
            controller.RemoveCounter(this);
        }

        _isActive = false;
    }

    public void OnDisapearAnimDidFinish() {
        controller.RemoveCounter(this);
    }
}
