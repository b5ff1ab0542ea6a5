/*
 * Drives a tutorial hand that shows a slash, a tap or a point gesture, using Animator triggers and
 * bools, HOTween tweens and, for slashes, a Vectrosity dash line. The private handlers
 * OnHandTouchDown and OnHandAnimDidFinish have no caller in this class. When called,
 * OnHandTouchDown starts the slide tween from start to end, and OnHandAnimDidFinish loops a slash,
 * ends a tap or completes a requested stop. Only one gesture plays at a time. Stop and Destroy can
 * defer teardown until a finish event arrives, and the receiver in the public fields is notified
 * by SendMessage. While enabled, game pause and popup events freeze the Animator.
 */
using System;
using UnityEngine;
using Holoville.HOTween;
using Vectrosity;

public class TutorialHand : MonoBehaviour
{
    private enum HandAnimType {
        None = 0,
        Slash = 1,
        Tap = 2,
        Point = 3
    }

    [Header("Mateials")]
    public Material dashlineMaterial;

    private Animator  animator;
    private HandAnimType animType = HandAnimType.None;
    private bool willAnimStop;
    /// <summary>
    /// Set by Stop for a slash, so that the next finish event ends the loop instead of restarting
    /// it.
    /// </summary>
    private bool willDestroy;
    /// <summary>
    /// Blocks new gestures. For a slash it is cleared only in OnHandAnimDidFinish after Stop; for a
    /// tap it is cleared by Stop or by the tap's own end; for a point only by Stop.
    /// </summary>
    private bool isPlaying;
    private Vector3 slashPoint1;
    private Vector3 slashPoint2;
    private VectorLine dashline;
    private GameObject dashlineGo;
    private Vector3[] dashlinePoints;
    private Tweener tween;

	public GameObject receiverObject;
	public string receiverAnimDidFinishMethodName;

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    public void StartSlashAnimation(Vector2 startPoint, Vector2 endPoint)
    {
        if (isPlaying) return;

        animType = HandAnimType.Slash;
        isPlaying = true;
        willAnimStop = false;

        slashPoint1 = startPoint;
        slashPoint2 = endPoint;

        transform.localRotation = Quaternion.Euler(0f, 0f, iSlash.Math.Angle2D(1, 0, slashPoint1.x - slashPoint2.x, slashPoint1.y - slashPoint2.y) + 180f);
  
        // Both ends start at the start point, so the line begins with zero length;
        // OnSlashSlideUpdate then moves the second end along with the hand.
        dashlinePoints = new Vector3[]{startPoint, startPoint};
        // A new material per line, so fading it leaves the shared dashlineMaterial unchanged.
        dashline = new VectorLine("Slash Dashline", dashlinePoints, new Material(dashlineMaterial), 24f, LineType.Continuous);
        dashline.layer = LayerMask.NameToLayer(iSlash.Config.layerNameUI);
        dashline.textureScale = 1f;
        dashlineGo = dashline.vectorObject;

        // The slide tween starts later, from OnHandTouchDown.
        StartSlashAnim();
    }

    public void StartTapAnimation(Vector2 point, float angle = 0f)
    {
        if (isPlaying) return;

        animType = HandAnimType.Tap;
        isPlaying = true;
        willAnimStop = false;

        StartTapAnim(point, angle);
    }

    public void StartPointAnimation(Vector2 point, float angle = 0f)
    {
        if (isPlaying) return;

        animType = HandAnimType.Point;
        isPlaying = true;
        willAnimStop = false;

        StartPointAnim(point, angle);
    }

    public void Stop(bool destroy = false)
    {
        if (!isPlaying) return;

        // A slash stops in stages. The slide tween is killed, the line fades over 0.2 s and
        // DestroyDashline is called by name, and the End trigger fires. isPlaying stays true until
        // OnHandAnimDidFinish sees willAnimStop.
        if (animType == HandAnimType.Slash)
        {
            if (tween != null)
            {
                HOTween.Kill(tween);
                tween = null;
            }

            willAnimStop = true;
            FadeOutDashline(0.2f, "DestroyDashline");
            animator.SetTrigger("End");
        }
        else if (animType == HandAnimType.Tap)
        {
            // Taps and points are marked stopped at once, and no callback is sent from here.
            animator.SetTrigger("Tap End");
            isPlaying = false;
        }
        else if (animType == HandAnimType.Point)
        {
            animator.SetTrigger("Point End");
            isPlaying = false;
        }

        // OnHandAnimDidFinish reads this flag later, when the slash's deferred finish arrives or
        // when a tap or point sends its end event.
        willDestroy = destroy;
    }

    /// <summary>
    /// Destroys the hand at once when it is idle; during a gesture it only sets willDestroy, which
    /// takes effect at the next finish event that ends the gesture (for a slash, only after Stop).
    /// </summary>
    public void Destroy()
    {
        if (isPlaying)
        {
            willDestroy = true;
        }
        else
        {
            // Resolves to UnityEngine.Object.Destroy, because the argument list differs from this
            // method's.
            Destroy(gameObject);
        }
    }

    private void Pause()
    {
        // Speed 0 freezes the Animator; HOTween tweens such as the slide are not paused here.
        animator.speed = 0f;
    }

    private void Resume()
    {
        animator.speed = 1f;
    }

    private void StartSlashAnim()
    {
        transform.position = slashPoint1;
        animator.SetBool("Tap", false);
        animator.SetBool("Touch Down", true);
        animator.SetBool("Touch Up", false);
        animator.SetBool("Point", false);
        animator.SetTrigger("Start");
    }

    private void StartSlashSlideAnimation()
    {
        float distance = Vector3.Distance(slashPoint1, slashPoint2);
        // The slide takes half the distance in seconds, so the hand covers 2 world units per
        // second on average; a 3-unit slash takes 1.5 s.
        float slideTime = distance/2;
        
		tween = HOTween.To(transform, slideTime, new TweenParms().IntId(iSlash.Config.tweenIdGame)
            .Prop("position", slashPoint2)
            .Ease(EaseType.EaseInOutSine)
			.OnStart(OnSlashSlideStart)
			.OnUpdate(OnSlashSlideUpdate)
			.OnComplete(OnSlashSlideAnimDidFinish)
			);
    }

    private void OnSlashSlideStart()
    {
        // Restores opaque white, because the previous loop's fade left the line at alpha 0.
        if (dashline.material) 
        {
            dashline.material.color = Color.white;
        }
    }

    private void OnSlashSlideUpdate()
    {
        // Moves the line's far end to the hand and redraws the line.
        dashlinePoints[1] = transform.position;
        if (dashline != null)
        {
            dashline.Draw3D();
        }
        else
        {
            Debug.Log("!!! ERRRR");
        }
    }

    private void OnSlashSlideAnimDidFinish()
    {
        tween = null;
        animator.SetBool("Touch Up", true);

        // This 0.4 s fade has no completion callback, so the line is kept and reused on the next
        // loop; only the fade started by Stop destroys it.
        FadeOutDashline(0.4f);
    }

    private void FadeOutDashline(float time, string OnCompleteFuncName = null)
    {
        var parms = new TweenParms();
        parms.IntId(iSlash.Config.tweenIdGame);
        parms.Prop("color", new Color(1, 1, 1, 0));
        if (OnCompleteFuncName != null)
        {
            // Completion by method name on this GameObject; this is how the private
            // DestroyDashline gets called.
            parms.OnComplete(gameObject, OnCompleteFuncName);
        }
        HOTween.To(dashline.material, time, parms);
    }

    private void DestroyDashline()
    {
        // Returns early when the line is already gone, for example when OnDestroy runs after the
        // stop fade destroyed it.
        if (dashline == null) return;
        
        Destroy(dashlineGo);
        dashline = null;
        dashlineGo = null;
    }

	private void TriggerAnimDidFinishCallback()
	{
		// Unlike TutorialAsset, this sends the message without an argument.
		if (receiverObject != null && receiverAnimDidFinishMethodName != null)
		{
			receiverObject.SendMessage(receiverAnimDidFinishMethodName);
		}
	}

    private void StartTapAnim(Vector2 point, float angle)
    {
        transform.position = point;
        if (angle != 0f)
        {
            transform.localRotation = Quaternion.Euler(0f, 0f, angle);
        }
        animator.SetBool("Tap", true);
        animator.SetBool("Touch Down", false);
        animator.SetBool("Touch Up", false);
        animator.SetBool("Point", false);
        animator.SetTrigger("Start");
    }

    private void StartPointAnim(Vector2 point, float angle)
    {
        transform.position = point;
        if (angle != 0f)
        {
            transform.localRotation = Quaternion.Euler(0f, 0f, angle);
        }
        animator.SetBool("Tap", false);
        animator.SetBool("Touch Down", false);
        animator.SetBool("Touch Up", false);
        animator.SetBool("Point", true);
        animator.SetTrigger("Start");
    }

    private void OnHandTouchDown()
    {
        StartSlashSlideAnimation();
    }

    private void OnHandTouchUp()
    {
        
    }

    private void OnHandAnimDidFinish()
    {
        // A pending stop takes precedence for every gesture type: the callback fires, and a
        // requested destroy happens.
        if (willAnimStop)
        {
            willAnimStop = false;
            isPlaying = false;
  
            TriggerAnimDidFinishCallback();
            if (willDestroy)
            {
                Destroy(gameObject);
            }
            return;
        }

        // Without a stop, a slash restarts from its start point and loops until Stop.
        if (animType == HandAnimType.Slash)
        {
            StartSlashAnim();
            return;
        }

        // A tap ends by itself after one cycle.
        if (animType == HandAnimType.Tap)
        {
            isPlaying = false;
            
            TriggerAnimDidFinishCallback();
            if (willDestroy)
            {
                Destroy(gameObject);
            }
            return;
        }

        // A point ends when stopped; its end event is the last one.
        if (animType == HandAnimType.Point && !isPlaying && willDestroy)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Handlers are attached only while enabled. OnDisable and OnDestroy both remove them, and
    /// removing a delegate that is not attached does nothing.
    /// </summary>
    private void OnEnable()
    {
        EventManager.OnGamePause += Pause;
        EventManager.OnGameResume += Resume;
        EventManager.OnPopupLayerVisible += Pause;
        EventManager.OnPopupLayerInvisible += Resume;
    }

    private void OnDisable()
    {
        UnregisterEvents();
    }

    private void OnDestroy()
    {
        UnregisterEvents();
        // The dash line lives on its own GameObject, so it has to be removed separately.
        DestroyDashline();
    }

    private void UnregisterEvents()
    {
        EventManager.OnGamePause -= Pause;
        EventManager.OnGameResume -= Resume;
        EventManager.OnPopupLayerVisible -= Pause;
        EventManager.OnPopupLayerInvisible -= Resume;
    }
}
