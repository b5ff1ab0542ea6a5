/*
 * Schedules and cancels Android local notifications and handles push registration through Prime31
 * plugins, as a lazily created singleton. The constructor loads stored notification ids from
 * PlayerPrefs and subscribes to plugin events. AddLocalNofifications first clears everything, then
 * schedules energy, roadblock, starter pack and return reminders from DataManager and OfferManager
 * state, and saves the ids the plugin returns. ClearLocalNotifications cancels those ids and saves
 * the emptied list, so scheduled notifications can be cancelled across launches. Push registration
 * results come back through GoogleCloudMessagingManager events, and a successful registration id
 * is passed to GSManager.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using I2.Loc;
using Prime31;

public class NotificationManager
{
	const string gcmSenderId = "YOUR_GCM_SENDER_ID";

	/// <summary>
	/// Fixed slots passed as cancelsNotificationId: 4500 for energy, 4501 to 4503 for return
	/// reminders, 4600 upward with one per LevelMode, and 4700 for the starter pack.
	/// </summary>
	private const int defaultNotificationStartIndex = 4500;
	private const int roadblockNotificationStartIndex = 4600;
	private const int starterPackNotificationStartIndex = 4700;

	/// <summary>
	/// Every LevelMode value in enum order; the roadblock loop gives each value its own slot from
	/// 4600 in this order.
	/// </summary>
	private Array levelModes;

	private bool _remoteNotificationRegisteredOnce;

	/// <summary>
	/// Ids must be loaded before any add or clear, because notificationIds stays null until
	/// LoadNotificationIds runs.
	/// </summary>
	public NotificationManager()
	{
		levelModes = Enum.GetValues(typeof(LevelMode));

		LoadNotificationIds();

		RegisterEvents();
	}

	private static NotificationManager _instance = null;
	private static readonly object padlock = new object();
	/// <summary>
	/// Creates the shared instance on first access; the lock keeps two threads from each
	/// constructing one and subscribing the event handlers twice.
	/// </summary>
	public static NotificationManager Instance
	{
		get
		{
			lock (padlock)
			{
				if (_instance == null)
				{
					_instance = new NotificationManager();
				}

				return _instance;
			}
		}
	}
	
	/// <summary>
	/// Registration completes asynchronously: success arrives through registrationSucceededEvent
	/// and ends in GSManager.RegisterPushId. The DataManager flag is set right after these calls,
	/// without waiting for that result.
	/// </summary>
	public void RegisterRemoteNotification()
	{
		GoogleCloudMessaging.register(gcmSenderId);

		GoogleCloudMessaging.checkForNotifications();

		DataManager.Instance.remoteNotificationRegisteredOnce = true;
	}

	public void UnregisterRemoteNotifications()
	{
		GoogleCloudMessaging.unRegister();
	}

	public void CancelAllRemoteNotifications()
	{
		GoogleCloudMessaging.cancelAll();
	}

	public int GetBadgeCount()
	{
		return 0;
	}

	public void SetBadgeCount(int count)
	{
	}

	private bool remoteNotificationRegistedOnce
	{
		get { return _remoteNotificationRegisteredOnce; }
	}

	#region Local Notifications

	/// <summary>
	/// Adds the local nofifications.
	/// </summary>
	public void AddLocalNofifications()
	{
		// Clearing first means each call replaces the whole schedule rather than adding
		// duplicates.
		ClearLocalNotifications();

		DataManager dataManager = DataManager.Instance;

		// Without user data, only the three return reminders below are scheduled.
		if(dataManager.userData != null)
		{
			long currentSecondsGMT = Ixtefen.Utils.GetGMTInSeconds();

			InGameItem energyItem = dataManager.energyItem;
			InGameItemSettings energyItemSettings = energyItem.settings;
			// Integer division: a maxAutoFillCount of 500 with an energyUnit of 100 gives 5
			// energies, and the notification is scheduled only while fewer than that are gainable.
			int maxEnergyCount = energyItemSettings.timeCost.maxAutoFillCount / dataManager.basicSettings.energyUnit;
			int gainableEnergyCount, unfilledCount;
			Energy.GetEnergyCounts(energyItem.count, out gainableEnergyCount, out unfilledCount);
			// add local notification for energy
			if(gainableEnergyCount < maxEnergyCount)
			{
				// Seconds left until the refill periods for the missing energy end; with start 1000,
				// amount 600, two periods missing and now 1300 it fires in 900 seconds.
				InGameItemTimeCost timeCost = energyItemSettings.timeCost;
				long secondForAutoFillingCompletedAt = (energyItem.fillStartTime + timeCost.amount * ((timeCost.maxAutoFillCount - energyItem.count + timeCost.itemCount - 1) / timeCost.itemCount)) - currentSecondsGMT;
				if(secondForAutoFillingCompletedAt > 0)
				{
					AddLocalNotification(EnergyFullText(), DateTime.Now.AddSeconds(secondForAutoFillingCompletedAt), defaultNotificationStartIndex);
				}
			}

			// add local notifications for roadblocks
			int notificationIndex = roadblockNotificationStartIndex;
			// The slot advances for every mode, even one that gets no notification, so the mode at
			// enum position k always uses 4600 + k.
			foreach(LevelMode levelMode in levelModes)
			{
				InGameItem roadblockItem = dataManager.GetRoadblockItem(levelMode);
				// A fillStartTime of zero or less means no unlock timer is running. With a start
				// of 1000, an amount of 3600 and a current time of 2000, the notification fires in
				// 2600 seconds.
				if(roadblockItem.fillStartTime > 0)
				{
					long secondForUnlocking = (roadblockItem.fillStartTime + roadblockItem.settings.timeCost.amount) - currentSecondsGMT;
					if(secondForUnlocking > 0)
					{
						AddLocalNotification(RoadblockUnlockedText(levelMode), DateTime.Now.AddSeconds(secondForUnlocking), notificationIndex);
					}
				}

				notificationIndex++;
			}

			// add local notification for starter pack
			StarterPackTimer spt = OfferManager.Instance.starterPackTimer;
			// Fires one hour before the offer ends and says 60 minutes remain. With 5400 seconds
			// left it fires in 1800 seconds; with an hour or less left, none is scheduled.
			if(spt != null && currentSecondsGMT < spt.endTime)
			{
				long endTime = spt.endTime - currentSecondsGMT;
				if(endTime > 3600)
				{
					AddLocalNotification(StarterPackNotificationText(60), DateTime.Now.AddSeconds(endTime - 3600), starterPackNotificationStartIndex);
				}
			}
		}

		// Range(0, 3) gives 0 to 2, so the three reminders use consecutive terms that
		// RandomNotificationText wraps by modulo; a value of 2 gives term indices 3, 4 and 0.
		int randomIndex = UnityEngine.Random.Range(0, 3);

		AddLocalNotification(RandomNotificationText(randomIndex + 1), DateTime.Now.AddDays(2), defaultNotificationStartIndex + 1);
		AddLocalNotification(RandomNotificationText(randomIndex + 2), DateTime.Now.AddDays(7), defaultNotificationStartIndex + 2);
		AddLocalNotification(RandomNotificationText(randomIndex + 3), DateTime.Now.AddMonths(1), defaultNotificationStartIndex + 3);

		// Persists the ids returned by the plugin so that a later clear, even after a restart, can
		// cancel them one by one.
		SaveNotificationIds();
	}

	/// <summary>
	/// Cancels everything through the plugin and also each stored id, then empties the list and
	/// saves it.
	/// </summary>
	public void ClearLocalNotifications()
	{
		EtceteraAndroid.cancelAllNotifications();

		for(int i = 0; i < notificationIds.Count; i++)
		{
			EtceteraAndroid.cancelNotification(notificationIds[i]);
		}

		ClearAllNotificationIds();

		SaveNotificationIds();
	}

	#endregion

	private string notificationIdsKey = "NotificationIds";
	private List<int> notificationIds;
	
	private void AddLocalNotification(string alertBody, DateTime fireDate, int notificationId)
	{
		// The delay is the whole number of seconds from now to fireDate, truncated by the cast to
		// long. The id the plugin returns, not the slot number, is what gets stored.
		var notification = new AndroidNotificationConfiguration((long)fireDate.Subtract(DateTime.Now).TotalSeconds, BundleInfo.productName, alertBody, BundleInfo.productName);
		notification.cancelsNotificationId = notificationId;
		notification.smallIcon = "notication_icon";
		notification.color = 0x0A94D6;
		int id = EtceteraAndroid.scheduleNotification(notification);

		notificationIds.Add(id);
	}

	private void LoadNotificationIds()
	{
		notificationIds = new List<int>();

		// PlayerPrefs returns an empty string for a missing key, so a first launch leaves the list
		// empty.
		string s = PlayerPrefs.GetString(notificationIdsKey);
		
		if(!string.IsNullOrEmpty(s))
		{
			int[] ids = Ixtefen.Utils.ConvertToIntArray(s);
			// A null parse result is ignored and leaves the list empty.
			if(ids != null)
			{
				for(int i = 0; i < ids.Length; i ++)
				{
					notificationIds.Add(ids[i]);
				}
			}
		}
	}

	private void SaveNotificationIds()
	{
		string s = string.Empty;
		// A null or empty list is saved as an empty string, which LoadNotificationIds reads back
		// as no ids.
		if(notificationIds != null && notificationIds.Count > 0)
		{
			s = Ixtefen.Utils.ConvertToString(notificationIds.ToArray());
		}

		PlayerPrefs.SetString(notificationIdsKey, s);
	}

	private void ClearAllNotificationIds()
	{
		if(notificationIds == null)
		{
			return;
		}

		notificationIds.Clear();
	}

	private static string EnergyFullText()
	{
		return LocalizationManager.GetTermTranslation("NOTIFICATION/ENERGY_FULL");
	}

	private static string RoadblockUnlockedText(LevelMode levelMode)
	{
		// Casual maps to one term, and every other mode maps to the ninja term.
		string term = (levelMode == LevelMode.Casual) ?
		"NOTIFICATION/ROADBLOCK_UNLOCKED" : "NOTIFICATION/NINJA_ROADBLOCK_UNLOCKED";

		return LocalizationManager.GetTermTranslation(term);
	}

	private static string RandomNotificationText(int index)
	{
		string[] notificationTerms = new string[]
		{
			"NOTIFICATION/COME_BACK_1", "NOTIFICATION/COME_BACK_2", "NOTIFICATION/COME_BACK_3", "NOTIFICATION/COME_BACK_4", "NOTIFICATION/COME_BACK_5"
		};

		// Modulo keeps indices above 4 in range, so index 5 wraps to COME_BACK_1.
		return LocalizationManager.GetTermTranslation(notificationTerms[index % notificationTerms.Length]);
	}

	private static string StarterPackNotificationText(int minutes)
	{
		string[] notificationTerms = new string[]
		{
			"NOTIFICATION/STARTERPACK_X_MINUTES_1", "NOTIFICATION/STARTERPACK_X_MINUTES_2", "NOTIFICATION/STARTERPACK_X_MINUTES_3", "NOTIFICATION/STARTERPACK_X_MINUTES_4"
		};

		// Picks one of the four terms at random and formats the minutes into the translated text.
		return string.Format(LocalizationManager.GetTermTranslation(notificationTerms[UnityEngine.Random.Range(0, notificationTerms.Length)]), minutes);
	}

	#region Remote Notifications
	void OnRemoteRegistrationSucceeded(string registrationId)
	{
		Debug.Log("RemoteRegistrationSucceeded: " + registrationId);

		GSManager.Instance.RegisterPushId(registrationId);
	}

	void OnRemoteRegistrationFailed(string error)
	{
		Debug.Log("RemoteRegistrationFailed: " + error);
	}
	void OnRemoteNotificationReceived(Dictionary<string, object> notifications)
	{
		Debug.Log("RemoteNotificationReceived: " + notifications);
	}
	#endregion

	#region Local Notifications

	void OnLocalNotificationReceived(string extraData)
	{
		Debug.Log("LocalNotificationReceived: " + extraData);
	}

	#endregion

	#region Prime31's GoogleCloudMessagingManager Events

	/// <summary>
	/// These plugin event handlers forward to the handlers above; RegisterEvents subscribes them.
	/// </summary>
	void OnCoreRemoteRegistrationSucceeded(string registrationId)
	{
		OnRemoteRegistrationSucceeded(registrationId);
	}

	void OnCoreRemoteRegistrationFailed(string error)
	{
		OnRemoteRegistrationFailed(error);
	}

	void OnCoreRemoteNotificationReceived(Dictionary<string, object> dict)
	{
		OnRemoteNotificationReceived(dict);
	}

	void OnCoreLocalNotificationReceiventEvent(string extraData)
	{
		OnLocalNotificationReceived(extraData);
	}

	#endregion

	/// <summary>
	/// The subscriptions are on static plugin events, so they keep this instance referenced for as
	/// long as they stay attached.
	/// </summary>
	private void RegisterEvents()
	{
		GoogleCloudMessagingManager.notificationReceivedEvent += OnCoreRemoteNotificationReceived;
		GoogleCloudMessagingManager.registrationSucceededEvent += OnCoreRemoteRegistrationSucceeded;
		GoogleCloudMessagingManager.registrationFailedEvent += OnCoreRemoteRegistrationFailed;
		
		EtceteraAndroidManager.notificationReceivedEvent += OnCoreLocalNotificationReceiventEvent;
	}
}
