/*
 * Wobbles its container and shows a countdown for the starter pack offer. While OfferManager has a
 * starterPackTimer, a CheckTimer coroutine reads it every 0.1 s of unscaled time, writes the label
 * and stops itself once time is up. The timer starts on enable and when the status event reports
 * active, and stops on disable, destroy or any status change; isTimerRunning keeps a single
 * coroutine running.
 */
using UnityEngine;
using System.Collections;
using Ixtefen;

public class StarterPackButton : MonoBehaviour
{
    private OfferManager offerManager;
    private StarterPackTimer timer;

    [Header("Linked Objects")]
    public Transform container;
    public Button button;

    public bool isActive { get { return button.isActive; } set { button.isActive = value;} }

    public TMPro.TextMeshPro label;

    private float animTime;

    private bool isTimerRunning = false;

    private void Awake()
    {
        offerManager = OfferManager.Instance;
    }

    private void Update()
    {
        animTime += Time.deltaTime;

        // The sine of elapsed seconds rocks the container by up to 2 degrees each way, one full
        // swing every 2π seconds.
        container.rotation = Quaternion.Euler(0, 0, Mathf.Sin(animTime) * 2f);
    }

    IEnumerator CheckTimer()
    {
        while (true)
        {
            int hour, min, sec;
            timer.GetTime ( out hour, out min, out sec);
            SetTimerLabel(hour, min, sec);
            
            if (timer.isTimeUp)
            {
                StopTimer();
            }

            yield return StartCoroutine (Utils.WaitForSecondsIgnoreTimeScale (0.1f));
        }
    }

    private void StartTimer()
    {
        if (isTimerRunning)
            return;

        timer = offerManager.starterPackTimer;
        if (timer == null)
            return;

        isTimerRunning = true;
        StartCoroutine("CheckTimer");
    }

    private void StopTimer()
    {
        if (!isTimerRunning)
            return;

        timer = null;
        isTimerRunning = false;

        StopCoroutine("CheckTimer");
    }

    private void SetTimerLabel(int hour, int min, int sec)
    {
        // Hours appear only when above zero: 1 h 5 min 9 s gives 01:05:09, and 0 h 5 min 9 s gives
        // 05:09.
        string s = min.ToString("D2") + ":" + sec.ToString("D2");
        if (hour > 0)
            s = hour.ToString("D2") + ":" + s;
        label.text = s;
    }

    private void OnStarterPackChanged(bool active)
    {
        // Stopping first means a reactivation fetches the timer from OfferManager again.
        StopTimer();
        if (active)
        {
            StartTimer();
        }
    }

    private void OnEnable()
    {
        // Resume the timer if it's running
        StartTimer();

        EventManager.OnStarterPackStatusChanged += OnStarterPackChanged;
    }

    void OnDisable()
    {
        StopTimer();
        UnsubscribeEvent();
    }

    void OnDestroy()
    {
        StopTimer();
        UnsubscribeEvent();
    }

    private void UnsubscribeEvent()
    {
        EventManager.OnStarterPackStatusChanged -= OnStarterPackChanged;
    }
}
