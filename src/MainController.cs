/*
 * Runs as the app's single persistent controller: the first instance survives scene loads and
 * starts the game's services in a fixed order, while later copies destroy themselves. Through a
 * PlayerPrefs flag it tracks whether the user left with zero energy and came back with energy,
 * reporting each change to GSManager and analytics. It also turns global events into reactions: a
 * wait indicator for screen locks, a deferred popup for failed saves, analytics for purchases and
 * a one-time Facebook connect reward.
 */
using UnityEngine;
using System.Collections.Generic;
using Ixtefen;
using iSlash;
using Holoville.HOTween;
using Unibill;

/// <summary>
/// Main Controller. 
/// </summary>
public class MainController : MonoBehaviour
{
	private static MainController _instance;

	[Header("Prefabs")]
	public GameObject waitIndicatorPrefab;
		
	private DataManager dataManager;
	private GSManager gsManager;
	private NotificationManager notificationManager;

	private WaitIndicator waitIndicator;

	private bool showUserDataFailedPopup;
	private bool isUserDataFailedPopupOpen;
	private bool? _userQuitWhenHasNoEnergy;
	
	private float lastBackButtonTime;
	
	public static MainController Instance
	{
		get { return _instance; }
	}
	
	private void Awake()
	{
		if (_instance == null)
		{
			_instance = this;
			// Only the accepted instance is kept across scene loads, so its subscriptions and
			// services stay alive for the whole session.
			DontDestroyOnLoad(transform.gameObject);
			Init();
		}
		else
		{
			Destroy(gameObject);
		}
	}
	
	/// <summary>
	/// Init this instance.
	/// </summary>
	private void Init()
	{
		Application.targetFrameRate = 60;
		Input.multiTouchEnabled = false;

		Device.InitDeviceData();
		QualityManager.Init();

		// dataManager and gsManager must both be set before CheckEnergyStatus, which reads both.
		dataManager = DataManager.Instance;

		AchievementManager.Init();
		AnalyticsManager.Init();
		AdManager.Init();

		var gsObject = new GameObject("GameSparks");
		gsObject.transform.parent = transform;
		gsManager = gsObject.AddComponent<GSManager>();
		gsManager.Init(dataManager.userData);

		Unibiller.Initialise(null);

		HOTween.Init(false, false, true);
		HOTween.EnableOverwriteManager(false);
		// Tweens default to unscaled time, so they keep running while Time.timeScale is 0.
		HOTween.defUpdateType = UpdateType.TimeScaleIndependentUpdate;

		CheckEnergyStatus(true);

		notificationManager = NotificationManager.Instance;
		// notificationManager is only assigned here, so OnApplicationPause and OnApplicationQuit
		// rely on Init having run on this object.
		notificationManager.ClearLocalNotifications();

		if (dataManager.remoteNotificationRegisteredOnce)
		{
			notificationManager.RegisterRemoteNotification();
		}

		SetDefaultDirectories();
	}

	/// <summary>
	/// Going to background schedules local notifications and may record a no-energy quit; returning
	/// clears them and may report a comeback.
	/// </summary>
	private void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus)
		{
			notificationManager.AddLocalNofifications();
			CheckEnergyStatus(false);
		}
		else
		{
			notificationManager.ClearLocalNotifications();
			CheckEnergyStatus(true);
		}
	}
	
	private void OnApplicationQuit()
	{
		notificationManager.AddLocalNofifications();
		CheckEnergyStatus(false);
	}

	private void Update()
	{
		// GetKey is true every frame while Escape is held, so the unscaled 0.75 second gap limits
		// it to one back press per interval, even with timeScale at 0.
		if (Input.GetKey(KeyCode.Escape) && Time.unscaledTime - lastBackButtonTime > 0.75f)
		{
			lastBackButtonTime = Time.unscaledTime;
			EventManager.AndroidBackButtonPressed();
		}
	}
	
	private void CheckEnergyStatus(bool userComeBack)
	{
		// The persisted flag is read once, lazily; any stored value other than "1" counts as
		// false.
		if (_userQuitWhenHasNoEnergy == null)
		{
			_userQuitWhenHasNoEnergy = PlayerPrefs.GetString("UserQuitWhenHasNoEnergy") == "1" ? true : false;
		}
		
		// Both branches act only on a change: a comeback is reported when the flag is set and
		// energy is above zero, a no-energy quit when the flag is clear and energy is exactly
		// zero. Example: pausing with 0 energy sets the flag; resuming with 1 energy clears it, so
		// a second resume logs nothing.
		if (userComeBack)
		{
			if (_userQuitWhenHasNoEnergy == true && _userQuitWhenHasNoEnergy != null && 
				dataManager.energyItem.count > 0)
			{			
				gsManager.UserNowHasEnergy();
				SetUserQuitWhenHasNoEnergy(false);
				
				AnalyticsManager.LogEvent("User:ComeBack:HasEnergy");
			}	
		}
		else
		{
			if (_userQuitWhenHasNoEnergy != null && !_userQuitWhenHasNoEnergy == true && 
				_userQuitWhenHasNoEnergy != null && dataManager.energyItem.count == 0)
			{
				gsManager.UserHasNoEnergy();	
				SetUserQuitWhenHasNoEnergy(true);
				
				AnalyticsManager.LogEvent("User:Quit:HasNoEnergy");
			}
		}
	}
	
	private void SetUserQuitWhenHasNoEnergy(bool status)
	{
		// Skips the PlayerPrefs write when the value is unchanged.
		if (_userQuitWhenHasNoEnergy == status && _userQuitWhenHasNoEnergy != null)
		{
			return;
		}

		_userQuitWhenHasNoEnergy = status;
		PlayerPrefs.SetString("UserQuitWhenHasNoEnergy", status ? "1" : "0");
	}

	private void SetDefaultDirectories()
	{
		var path = FileUtils.GetFullPath(Config.profilePictureCachePath);
		
		if (!System.IO.Directory.Exists(path))
		{
			// CreateDirectory also makes any missing parent folders in the path.
			System.IO.Directory.CreateDirectory(path);
		}
	}
	
	private void OnIAPReceiptReceived(DLPurchase purchase)
	{
		var unibillId = purchase.unibillId;
		
		var item = Unibiller.GetPurchasableItemById(unibillId);
		
		string signature = null;
					
		if (purchase != null && purchase.receipt != null)
		{
			// signature stays null when the receipt is missing, does not parse to a JSON object,
			// or has no "signature" key.
			var dict = Facebook.MiniJSON.Json.Deserialize(purchase.receipt) as Dictionary<string, object>; 
			
			if (dict != null && dict.ContainsKey("signature"))
			{
				signature = (string) dict["signature"];
			}
		}
		
		string itemName = null;
		string itemType = null;
		string cartType = null;
		// A purchase counts as a coin pack when hard coin settings exist for its id, otherwise as
		// a starter pack when it matches either of the first two starter pack keys; anything else
		// leaves itemType and itemName null.
		var settings = HardCoinPurchaseSettings.GetCoinSettings(dataManager.hardCoinSettings, unibillId);
		
		if (settings != null)
		{
			itemType = "CoinPack";
			itemName = settings.name;

			AnalyticsManager.GainResource(AnalyticsManager.ResourceCurrency.HardCoin, settings.amount,
										  AnalyticsManager.ResourceItemType.IAP, itemType);
		}
		else if (unibillId == StarterPack.purchaseKeys[0] || unibillId == StarterPack.purchaseKeys[1])
		{
			OfferManager.Instance.StarterPackPurchased();
			
			itemType = "StarterPack";
			itemName = OfferManager.Instance.GetStarterPackName(unibillId);
			var coinAmount = dataManager.starterPackSettings.coinCount;

			if (coinAmount > 0)
			{
				AnalyticsManager.GainResource(AnalyticsManager.ResourceCurrency.HardCoin, coinAmount,
			                              AnalyticsManager.ResourceItemType.IAP, itemType);
			}
		}

		// The transaction is logged for every purchase, classified or not, and cartType is always
		// null here.
		AnalyticsManager.Transaction(item.isoCurrencySymbol, item.priceInLocalCurrency, itemType,
		                             itemName, cartType, purchase, signature);

		dataManager.userDidSpendMoney = true;
	}
	
	private void ShowUserDataSaveFailPopup()
	{
		var popup = PopupManager.CreateUserDataSaveFailed("Can't Save", "This is probably because your disk is full. Please free up some storage and try again.", "Retry");
		// The close callback is found by method name, so renaming OnUserDataSaveFaildPopupClose
		// breaks it without a compile error.
		popup.SetCloseCallBack(gameObject, "OnUserDataSaveFaildPopupClose");
		popup.Show(true, true);

		// Clearing the pending flag and setting the open flag keep OnSceneChanged and
		// OnUserDataSaveFailed from opening a second popup.
		showUserDataFailedPopup = false;
		isUserDataFailedPopupOpen = true;

		AnalyticsManager.LogError("UserData:NotEnoughSpace");
	}
	
	/// <summary>
	/// Called when [user data save faild].
	/// </summary>
	private void OnUserDataSaveFailed()
	{
		//Check for already shown if so ignore;
		if (isUserDataFailedPopupOpen)
		{
			return;
		}

		//Check for current scene
		if (CurrentSceneConvenientForPopup())
		{
			ShowUserDataSaveFailPopup();
		}
		else
		{
			// The popup waits until OnSceneChanged lands in the Menu or Game scene.
			showUserDataFailedPopup = true;
		}
	}

	/// <summary>
	/// Raises the user data save faild popup close event.
	/// </summary>
	private void OnUserDataSaveFaildPopupClose()
	{
		isUserDataFailedPopupOpen = false;
	}

	/// <summary>
	/// Raises the scene changed event.
	/// </summary>
	/// <param name="sceneName">Scene name.</param>
	private void OnSceneChanged(string sceneName)
	{
		if (showUserDataFailedPopup && !isUserDataFailedPopupOpen && CurrentSceneConvenientForPopup())
		{
			ShowUserDataSaveFailPopup();
		}
	}

	/// <summary>
	/// Determines whether current scene convenient for popup.
	/// </summary>
	/// <returns><c>true</c> if current scene convenient for popup; otherwise, <c>false</c>.</returns>
	private bool CurrentSceneConvenientForPopup()
	{
		return SceneManager.currentSceneName == "Menu" || SceneManager.currentSceneName == "Game";
	}

	/// <summary>
	/// Raises the screen lock event for core time Game Sparks
	/// </summary>
	private void OnScreenLock()
	{
		if (waitIndicator == null)
		{			
			// The indicator is created on the first lock and reused until OnWaitIndicatorInvisible
			// drops it.
			waitIndicator = Instantiate(waitIndicatorPrefab).GetComponent<WaitIndicator>();
			waitIndicator.transform.localPosition = new Vector3(0, 0, -9.5f);
			waitIndicator.Init(gameObject);
		}

		waitIndicator.Show();
	}

	/// <summary>
	/// Raises the screen unlock event for core time Game Sparks
	/// </summary>
	private void OnScreenUnlock()
	{
		if(waitIndicator == null) return;

		waitIndicator.Hide();
	}
	
	/// <summary>
	/// Raises the wait indicator invisible event.
	/// </summary>
	private void OnWaitIndicatorInvisible()
	{
		// Clearing the reference makes the next OnScreenLock create a new indicator; until then
		// OnScreenUnlock returns early.
		waitIndicator = null;
	}

	/// <summary>
	/// Raises the facebook status change event.
	/// </summary>
	/// <param name="status">If set to <c>true</c> status.</param>		
	private void OnFacebookStatusChange(bool status)
	{
		// The status argument is ignored; login is read from gsManager, and the reward is granted
		// only while uncollected, so repeated auth changes pay it once.
		if (gsManager.IsFacebookLoggedIn() && !dataManager.IsRewardCollected(RewardManager.facebookConnectRewardsKey))
		{
			var reward = dataManager.GetReward(RewardManager.facebookConnectRewardsKey);
			dataManager.CollectReward(reward, "Facebook Connect");

			AnalyticsManager.LogFacebookConnectEvent();
		}
	}

	/// <summary>
	/// Raises the enable event.
	/// </summary>
	private void OnEnable()
	{
		// Handlers are removed on both disable and destroy; removing a delegate that is not
		// attached does nothing, so the double removal is harmless.
		EventManager.OnSceneChanged += OnSceneChanged;
		EventManager.OnUserDataSaveFailed += OnUserDataSaveFailed;
		GSEventManager.OnIAPReceiptReceived += OnIAPReceiptReceived;
		GSEventManager.OnScreenLock += OnScreenLock;
		GSEventManager.OnScreenUnlock += OnScreenUnlock;
		GSEventManager.OnFacebookAuthChange += OnFacebookStatusChange;
	}
	
	/// <summary>
	/// Raises the disable event.
	/// </summary>
	private void OnDisable()
	{
		UnsubscribeEvent();
	}
	
	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	private void OnDestroy()
	{
		UnsubscribeEvent();
	}
	
	/// <summary>
	/// Unsubscribes the event.
	/// </summary>
	private void UnsubscribeEvent()
	{
		EventManager.OnSceneChanged -= OnSceneChanged;
		EventManager.OnUserDataSaveFailed -= OnUserDataSaveFailed;
		GSEventManager.OnIAPReceiptReceived -= OnIAPReceiptReceived;
		GSEventManager.OnScreenLock -= OnScreenLock;
		GSEventManager.OnScreenUnlock -= OnScreenUnlock;
		GSEventManager.OnFacebookAuthChange -= OnFacebookStatusChange;
	}
}
