using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// The bar at the top of the menu screens with the player's energy, hard coins and soft coins. It
/// follows the counts, opens the matching shop on a tap ("Energy", "HardCoin", "SoftCoin") and
/// slides up out of the screen while popups that ask for it are open.
/// </summary>
public class Dashboard : MonoBehaviour {

	public enum DashboardStatus {
		WillVisible,
		Visible,
		WillInvisible,
		Invisible
	}

	public DashboardCell energyCell;
	public DashboardCell hardCoinCell;
	public DashboardCell softCoinCell;
	/// <summary>How far the bar moves up to leave the screen.</summary>
	public float hideOffset = 2f;

	private DashboardStatus _status = DashboardStatus.Visible;
	private Vector3 visiblePosition;
	private DataManager dataManager;

	public DashboardStatus status {
		get { return _status; }
	}

	public bool isActive {
		set { SetActive(value); }
	}

	/// <summary>Switches the cells' input.</summary>
	public void SetActive(bool active) {
		energyCell.isActive = hardCoinCell.isActive = softCoinCell.isActive = active;
	}

	public void Show() {
		Move(DashboardStatus.WillVisible, visiblePosition, DashboardStatus.Visible);
	}

	public void Hide() {
		Move(DashboardStatus.WillInvisible, visiblePosition + new Vector3(0f, hideOffset, 0f), DashboardStatus.Invisible);
	}

	private void Move(DashboardStatus moving, Vector3 position, DashboardStatus done) {
		_status = moving;
		HOTween.Kill(transform);
		HOTween.To(transform, 0.3f, new TweenParms()
			.Prop("localPosition", position)
			.Ease(EaseType.EaseOutSine)
			.UpdateType(UpdateType.TimeScaleIndependentUpdate)
			.OnComplete(() => _status = done));
	}

	private void UpdateCounts() {
		energyCell.SetCount(dataManager.energyItem.count);
		hardCoinCell.SetCount(dataManager.hardCoin);
		softCoinCell.SetCount(dataManager.softCoin);
	}

	private void On_ButtonUp(Button button) {
		Popup popup = null;
		switch (button.buttonName) {
		case "Energy":
			popup = PopupManager.CreateEnergyBuyBigPopup("Dashboard");
			break;
		case "HardCoin":
			popup = PopupManager.CreateHardCoinBuyPopup("Dashboard");
			break;
		case "SoftCoin":
			popup = PopupManager.CreateSoftCoinBuyPopup("Dashboard");
			break;
		}
		if (popup != null) {
			popup.Show(true, true);
		}
	}

	private void OnInGameItemChanged(InGameItem item) {
		UpdateCounts();
	}

	void Awake() {
		dataManager = DataManager.Instance;
		visiblePosition = transform.localPosition;
	}

	void OnEnable() {
		UpdateCounts();
		EventManager.OnHardCoinCountChanged += UpdateCounts;
		EventManager.OnSoftCoinCountChanged += UpdateCounts;
		EventManager.OnInGameItemChanged += OnInGameItemChanged;
	}

	void OnDisable() {
		EventManager.OnHardCoinCountChanged -= UpdateCounts;
		EventManager.OnSoftCoinCountChanged -= UpdateCounts;
		EventManager.OnInGameItemChanged -= OnInGameItemChanged;
	}
}
