/*
 * Keeps one AdMob interstitial per game location, loaded at start-up and again when GSEventManager
 * reports an ad change, with SessionDataManager deciding which locations get their first load and
 * whether a show is allowed. Each ad requests its own replacement as it closes. ShowAdInLocation
 * checks neither readiness nor session rules; ShouldShowAdInLocation does.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using iSlash;
using GoogleMobileAds.Api;

public class AdManager
{
	public enum AdLocation
	{
		Map,
		LevelFail,
		LevelComplete
	}

	public delegate void AdCloseDelegate();

	/// <summary>
	/// Holds only locations that have been loaded at least once; a missing key means no ad exists
	/// for that location.
	/// </summary>
	private static Dictionary<AdLocation, InterstitialAd> interstitials;
	private static Dictionary<AdLocation, string> interstitialIds;

	static AdManager()
	{
		interstitials = new Dictionary<AdLocation, InterstitialAd>(3);

		interstitialIds = new Dictionary<AdLocation, string>()
		{
			{AdLocation.Map, "YOUR_ADMOB_INTERSTITIAL_ID_MAP"},
			{AdLocation.LevelFail, "YOUR_ADMOB_INTERSTITIAL_ID_LEVEL_FAIL"},
			{AdLocation.LevelComplete, "YOUR_ADMOB_INTERSTITIAL_ID_LEVEL_COMPLETE"}
		};
	}

	public static void Init()
	{
		LoadAllAds();
		GSEventManager.OnAdsChanged += OnAdsChanged;
	}

	private static void LoadAllAds()
	{
		var sessionDataManager = SessionDataManager.Instance;

		var adLocations = Enum.GetValues(typeof(AdLocation));
		// Every enum value is visited, so a new AdLocation needs a matching entry in
		// interstitialIds or the lookup in LoadAd throws KeyNotFoundException.
		foreach (AdLocation adLocation in adLocations)
		{
			var adLocationString = adLocation.ToString();
			if (sessionDataManager.ShouldCallInitialCacheForAdLocation(adLocationString))
			{
				LoadAd(adLocation);

				sessionDataManager.DidCallInitialCacheForAdLocation(adLocationString);
			}
		}
	}

	private static void LoadAd(AdLocation adLocation)
	{
		// Create and load an interstitial.
		InterstitialAd interstitial = new InterstitialAd(interstitialIds[adLocation]);
		AdRequest request = new AdRequest.Builder().Build();
		interstitial.LoadAd(request);

		// when an ad is opened
		interstitial.AdOpened += (object sender, EventArgs e) =>
		{
			SessionDataManager.Instance.DidShowAdInLocation(adLocation.ToString());
		};

		// when an ad is closed
		interstitial.AdClosing += (object sender, EventArgs e) =>
		{
			// Reloading stores a new instance under the same key, so later shows use a fresh ad
			// rather than the one that just closed.
			LoadAd(adLocation);
		};

		interstitials[adLocation] = interstitial;
	}

	public static bool ShouldShowAdInLocation(AdLocation location)
	{
		if (Application.isEditor || !interstitials.ContainsKey(location) || !SessionDataManager.Instance.ShouldShowAdInLocation(location.ToString()))
		{
			return false;
		}

		return interstitials[location].IsLoaded();
	}

	public static void ShowAdInLocation(AdLocation location, AdCloseDelegate onCloseEvent = null)
	{
		// In the editor or before any load, returns without showing and without invoking
		// onCloseEvent.
		if (Application.isEditor || !interstitials.ContainsKey(location))
		{
			return;
		}

		var interstitial = interstitials[location];
		// Each call with a callback adds one more AdClosed handler to the instance currently
		// stored for the location.
		if (onCloseEvent != null)
		{
			interstitial.AdClosed += (object sender, EventArgs e) =>
			{
				onCloseEvent();
			};
		}

		interstitial.Show();
	}

	private static void OnAdsChanged()
	{
		LoadAllAds();
	}

}
