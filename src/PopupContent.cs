/*
 * Serves as the base for the content placed inside a Popup. Popup calls its lifecycle hooks in
 * order: will-enter, enter, will-exit, exit. It tracks a matching status. Depending on the
 * inspector setting, it can hide or show the scene's Dashboard when entering and undo that change
 * when exiting.
 */
using UnityEngine;

public class PopupContent : MonoBehaviour
{
    public enum DashboardStatus
    {
        DontTouch,
        Hide,
        Show
    }

    [System.NonSerialized]
    public Popup popup;

    protected Dashboard dashboard;

    [Header("Dashboard")]
    public DashboardStatus _dashboardEnterStatus;
    DashboardStatus _dashboardExitStatus;

    protected PopupContentStatus _status = PopupContentStatus.Invisible;
    public PopupContentStatus status
    {
        get
        {
            return _status;
        }
    }

    public virtual void OnButtonStatusChanged(bool enabled)
    {

    }

    /// <summary>
    /// The close button in the base class closes and destroys the popup with animation. Subclasses
    /// can override this to confirm or delay the close.
    /// </summary>
    public virtual void OnCloseButtonPressed()
    {
        popup.Close();
    }

    private Dashboard FindDashboard()
    {
        // The dashboard is found with a scene-wide search the first time it is needed and cached
        // in the field after that.
        return FindObjectOfType(typeof(Dashboard)) as Dashboard;
    }

    public virtual void OnWillEnterScreen()
    {
        _status = PopupContentStatus.WillEnterScreen;

        if (_dashboardEnterStatus == DashboardStatus.Hide)
        {
            if (dashboard == null)
                dashboard = FindDashboard();
            // A dashboard that is visible or already leaving is told to hide, and is restored when
            // the popup exits.
            if (dashboard.status == Dashboard.DashboardStatus.Visible ||
                dashboard.status == Dashboard.DashboardStatus.WillInvisible)
            {
                _dashboardExitStatus = DashboardStatus.Show;
                dashboard.Hide();
            }
        }
        else if (_dashboardEnterStatus == DashboardStatus.Show)
        {
            if (dashboard == null)
                dashboard = FindDashboard();
            // A dashboard that is hidden or leaving is shown, and is hidden again when the popup
            // exits.
            if (dashboard.status == Dashboard.DashboardStatus.Invisible ||
                dashboard.status == Dashboard.DashboardStatus.WillInvisible)
            {
                _dashboardExitStatus = DashboardStatus.Hide;
                dashboard.Show();
            }
        }
    }

    public virtual void OnEnterScreen()
    {
        _status = PopupContentStatus.Visible;
    }

    public virtual void OnWillExitScreen()
    {
        _status = PopupContentStatus.WillExitScreen;
    }

    public virtual void OnExitScreen()
    {
        _status = PopupContentStatus.Invisible;

        if (_dashboardExitStatus == DashboardStatus.Hide)
        {
            if (dashboard == null)
                dashboard = FindDashboard();
            dashboard.Hide();
        }
        else if (_dashboardExitStatus == DashboardStatus.Show)
        {
            if (dashboard == null)
                dashboard = FindDashboard();
            dashboard.Show();
        }
    }
}
