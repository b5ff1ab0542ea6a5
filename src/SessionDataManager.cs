/*
 * Keeps the per-session settings that the server nests under SessionData in a response's script
 * data: news items, ad placement rules and store badges, all on one lazily created shared
 * instance. CheckResponseForSessionData hands that block to UpdateSessionData. UpdateSessionData
 * replaces each section only when present and fires the matching GSEventManager notification
 * afterwards. The ad methods work in pairs: ShouldShowAdInLocation counts an attempt and answers,
 * and DidShowAdInLocation resets the count and starts the shared cooldown. The initial-cache pair
 * works the same way, once per location.
 */
using System.Collections.Generic;
using GameSparks.Core;
using UnityEngine;

public class SessionDataManager
{
	private bool adsDisabledForThisSession = false;                            // If true, we don't show any ads in this session

	public List<NewsItem> newsItems = new List<NewsItem>(1);                    // News items from the Server

	/// <summary>
	/// Default gap, replaced when the session data carries minSecondsBetweenAds.
	/// </summary>
	private long minSecondsBetweenAds = 30;                                     // Min time between showing any 2 ads

	// Ads
	private Dictionary<string, AdLocation> adLocations = new Dictionary<string, AdLocation>();                  // AdLocations defined by the Server Session Data
	private Dictionary<string, AdLocationTracker> adLocationTrackers = new Dictionary<string, AdLocationTracker>();              // This tracks how each AdLocation is used, so it obeys the time limits
	/// <summary>
	/// Shared by every location, so showing an ad anywhere starts the gap for all of them. It stays
	/// 0 until the first DidShowAdInLocation.
	/// </summary>
	private long lastShownAdSeconds = 0;                                        // Time (in seconds) of when the last ad was shown

	public List<StoreBadge> discountBadges = new List<StoreBadge>(0);           // Store InGameButtons, for Discounted items
	public List<StoreBadge> infoBadges = new List<StoreBadge>(0);               // Store InGameButtons, for new/updated items

	public enum NewsItemAction
	{
		Dismiss,
		Link,
		Buy
	}

	/// <summary>
	/// One entry of the news list. A default instance keeps newsId -1 until InitWithData fills it.
	/// </summary>
	public class NewsItem
	{
		public int newsId = -1;
		
		public string title;
		public string text;
		
		public string imageId;
		public string imageURL;
		
		public NewsItemAction actionType;
		public string actionLinkURL;
		public string actionIAP;
		
		public NewsItem()
		{
			
		}
		
		/// <summary>
		/// Returns null when newsId is missing, and LoadNewsItems drops such entries. Otherwise it
		/// fills every field and returns itself, so it can be chained after the constructor.
		/// </summary>
		public NewsItem InitWithData(GSData data)
		{
			int? newsIdNullable = data.GetInt("newsId");
			if (newsIdNullable == null)
			{
				return null;
			}
			newsId = newsIdNullable.Value;
			
			title = data.GetString("title");
			
			text = data.GetString("text");
			
			imageId = data.GetString("imageId");
			imageURL = data.GetString("imageURL");
			
			string actionStr = data.GetString("actionType");
			
			// Exact, case-sensitive match; a missing or unknown actionType falls back to Dismiss.
			if (actionStr == "Link")
			{
				actionType = NewsItemAction.Link;
			}
			else if (actionStr == "Buy")
			{
				actionType = NewsItemAction.Buy;
			}
			else
			{
				actionType = NewsItemAction.Dismiss;
			}
			
			actionLinkURL = data.GetString("actionLinkURL");
			if (actionLinkURL == null)
			{
				actionLinkURL = data.GetString("actionLinkURL_Android");
			}
			
			actionIAP = data.GetString("actionIAP");
			
			return this;
		}
	}
	
	private class AdLocation
	{
		// Numbers indicating, for a given "AdLocation", when the server wants us to show it
		// i.e. if firstShow == 3 and frequency == 2, we'd see: 3, 5, 7, 9, 11, 13...
		public int frequency = 0;
		public int firstShow = 0;
	
		public AdLocation()
		{
			
		}
		
		/// <summary>
		/// Returns null when data is null or either number is missing. LoadAdLocations stores that
		/// null, which turns the location off. frequency may already be set when firstShow turns
		/// out missing, but the object is dropped anyway.
		/// </summary>
		public AdLocation LoadGSData(GSData data)
		{
			if (data == null)
			{
				return null;
			}
			
			long? freq = data.GetNumber("frequency");
			long? firstSh = data.GetNumber("firstShow");
			
			if (freq != null)
			{
				frequency = (int)freq.Value;
			}
			else
			{
				return null;
			}

			if (firstSh != null)
			{
				firstShow = (int)firstSh.Value;
			}
			else
			{
				return null;
			}
			
			return this;
		}
	}
	
	/// <summary>
	/// Created on demand for each location name and never removed, so its counts survive
	/// LoadAdLocations replacing the rules.
	/// </summary>
	private class AdLocationTracker
	{
		// The client uses this to track
		public int currentAttempt = 0;                      // If == AdLocation.firstShow, we'll show it
		public bool didCallInitialCache = false;
		
		public int numShown = 0;
		
		public AdLocationTracker()
		{
			
		}
	}
	
	public class StoreBadge
	{
		public string uniformId;
		public string text;
		
		public Color bgColor = new Color(1.0f, 1.0f, 1.0f);
		public Color labelColor = new Color(1.0f, 1.0f, 1.0f);
		public float? scale;
		
		public StoreBadge(GSData badgeData)
		{
			this.uniformId = badgeData.GetString("uniformId");
			this.text = badgeData.GetString("text");
			this.scale = badgeData.GetFloat("scale");
			
			GSData bgData = badgeData.GetGSData("bg");
			this.bgColor = ParseColor(bgData);
			
			GSData labelData = badgeData.GetGSData("label");
			this.labelColor = ParseColor(labelData);
		}
		
		/// <summary>
		/// Maps 0..255 to 0..1, so 128 becomes about 0.502. A missing or out-of-range component
		/// becomes 1, so data holding only r 0 parses as (0, 1, 1).
		/// </summary>
		private float ConvertToColorFloat(int? c)
		{
			if (!c.HasValue)
				return 1.0f;
			
			float f = c.Value;
			if (f < 0 || f > 255)
				return 1.0f;
			
			return f / 255.0f;
		}
		
		/// <summary>
		/// Assumes the "colorData" is in 0..255, not 0..1
		/// </summary>
		/// <param name="colorData"></param>
		/// <returns></returns>
		private Color ParseColor(GSData colorData)
		{
			if (colorData == null)
				return Color.white;
			
			int? rVal = colorData.GetInt("r");
			int? gVal = colorData.GetInt("g");
			int? bVal = colorData.GetInt("b");
			
			return new Color(ConvertToColorFloat(rVal), ConvertToColorFloat(gVal), ConvertToColorFloat(bVal));
		}
	}

	/// <summary>
	/// Created on the first read of Instance; later reads return the same object.
	/// </summary>
	private static SessionDataManager _instance = null;

	private AdLocationTracker TrackerForAdLocation(string adLocation)
	{
		if (!adLocationTrackers.ContainsKey(adLocation))
		{
			adLocationTrackers[adLocation] = new AdLocationTracker();
		}
		
		return adLocationTrackers[adLocation];
	}
	
	/// <summary>
	/// Every call counts as an attempt, even when the cooldown or adsDisabled blocks it. A location
	/// that reaches its count while blocked therefore shows at the first call after the gap ends.
	/// With firstShow 3 and frequency 2, calls 1 and 2 return false and call 3 returns true. After
	/// DidShowAdInLocation resets the count, call 4 is false and call 5 is true.
	/// </summary>
	public bool ShouldShowAdInLocation(string adLocation)
	{
		AdLocationTracker _tracker = TrackerForAdLocation(adLocation);
		_tracker.currentAttempt++;

		var currentSeconds = Ixtefen.Utils.GetGMTInSeconds();
		if (adsDisabledForThisSession || (currentSeconds - lastShownAdSeconds) < minSecondsBetweenAds)
			return false;
		
		if (adLocations.ContainsKey(adLocation))
		{
			AdLocation _location = adLocations[adLocation];
			if (_location != null && _tracker != null)
			{
				// A frequency of zero or below turns the location off, including its first show.
				if (_location.frequency <= 0)
					return false;
				
				if (_tracker.numShown == 0)
				{
					if (_tracker.currentAttempt >= _location.firstShow)
						return true;
				}
				else 
				{
					if (_tracker.currentAttempt >= _location.frequency)
						return true;
				}
			}
		}
	
		// Locations the server has not listed, or listed with incomplete data, never show.
		return false;
	}
	
	/// <summary>
	/// Without this call currentAttempt keeps rising, so every later check passes the count test
	/// and only the cooldown holds ads back.
	/// </summary>
	public void DidShowAdInLocation(string adLocation)
	{
		var _tracker = TrackerForAdLocation(adLocation);
		_tracker.currentAttempt = 0;
		_tracker.numShown++;
		lastShownAdSeconds = Ixtefen.Utils.GetGMTInSeconds();
	}
	
	/// <summary>
	/// True only for listed locations with a positive frequency, and only until
	/// DidCallInitialCacheForAdLocation marks the location.
	/// </summary>
	public bool ShouldCallInitialCacheForAdLocation(string adLocation)
	{
		AdLocationTracker _tracker = TrackerForAdLocation(adLocation);
		
		if (adLocations.ContainsKey(adLocation))
		{
			AdLocation _location = adLocations[adLocation];
			return (!_tracker.didCallInitialCache && _location != null && _location.frequency > 0);
		}
		else
		{
			return false;
		}
	}
	
	public void DidCallInitialCacheForAdLocation(string adLocation)
	{
		AdLocationTracker _tracker = TrackerForAdLocation(adLocation);
		_tracker.didCallInitialCache = true;	
	}

	#region singleton
	public static SessionDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new SessionDataManager();
			}
			
			return _instance;
		}
	}
	#endregion

	/// <summary>
	/// Responses without script data or without a SessionData block change nothing.
	/// </summary>
	public void CheckResponseForSessionData(GSTypedResponse response)
	{		
		GSData data = response.ScriptData;
		
		if (data != null)
		{
			// Session Data should just be nested within all script hooks
			GSData sessionData = data.GetGSData("SessionData");
			if (sessionData != null)
			{
				UpdateSessionData(sessionData);
			}
		}
	}

	/// <summary>
	/// Each section is optional and independent, and an absent key keeps the current value. For
	/// example, adsDisabled from an earlier response persists until the server sends it again.
	/// </summary>
	private void UpdateSessionData(GSData sessionData)
	{
		if (sessionData != null)
		{
			// News
			List<GSData> newsItemList = sessionData.GetGSDataList("news");
			if (newsItemList != null)
			{
				LoadNewsItems(newsItemList);
				GSEventManager.NewsItemsChanged();
			}
			
			// Ads
			GSData adLocationData = sessionData.GetGSData("adLocations");
			if (adLocationData != null)
			{
				LoadAdLocations(adLocationData);
				GSEventManager.AdsChanged();
			}
			
			bool? adsDisabled = sessionData.GetBoolean("adsDisabled");
			if (adsDisabled != null)
			{
				this.adsDisabledForThisSession = adsDisabled.Value;
			}
			
			long? minTime = sessionData.GetLong("minSecondsBetweenAds");
			if (minTime != null)
			{
				this.minSecondsBetweenAds = minTime.Value;
			}
			
			// Store badges
			GSData storeBadgesData = sessionData.GetGSData("storeBadges");
			if (storeBadgesData != null)
			{
				LoadStoreBadges(storeBadgesData);
				GSEventManager.StoreBadgesChanged();
			}
		}
	}

	/// <summary>
	/// Both lists are cleared first. A storeBadges block missing one of the lists therefore empties
	/// that list instead of keeping the old badges.
	/// </summary>
	private void LoadStoreBadges(GSData storeBadgesData)
	{
		if (storeBadgesData == null)
			return;
		
		discountBadges.Clear();
		infoBadges.Clear();
		
		List<GSData> discountBadgesData = storeBadgesData.GetGSDataList("discountBadges");
		if (discountBadgesData != null)
		{
			foreach (GSData data in discountBadgesData)
			{
				discountBadges.Add(new StoreBadge(data));
			}
		}
		
		List<GSData> infoBadgesData = storeBadgesData.GetGSDataList("infoBadges");
		if (infoBadgesData != null)
		{
			foreach (GSData data in infoBadgesData)
			{
				infoBadges.Add(new StoreBadge(data));
			}
		}
	}
	
	#region Ad locations
	
	/// <summary>
	/// Replaces all rules but keeps the trackers, so attempt counts carry over. Entries that fail
	/// to parse are stored as null.
	/// </summary>
	private void LoadAdLocations(GSData adLocationDatas)
	{
		if (adLocationDatas == null)
			return;
		
		adLocations.Clear();
		var keys = adLocationDatas.BaseData.Keys;
		foreach (string key in keys)
		{
			adLocations[key] = new AdLocation().LoadGSData(adLocationDatas.GetGSData(key));
		}
	}
	
	#endregion // Ad locations

	#region When the news is updated

	/// <summary>
	/// Entries without a newsId are skipped; the rest keep the server's order.
	/// </summary>
	private void LoadNewsItems(List<GSData> newsDatas)
	{
		if (newsDatas == null)
			return;
		
		newsItems.Clear();
		
		int count = newsDatas.Count;
		for (int i = 0; i < count; ++i)
		{
			NewsItem item = new NewsItem().InitWithData(newsDatas[i]);
			if (item != null)
			{
				newsItems.Add(item);
			}
		}
	}

	#endregion // When the news is updated
}
