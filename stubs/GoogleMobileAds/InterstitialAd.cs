// Stand-in for Google Mobile Ads (GoogleMobileAds.Api): an interstitial never loads, so none is
// shown and its events never fire.
using System;

namespace GoogleMobileAds.Api
{
	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public class InterstitialAd
	{
		public InterstitialAd(string adUnitId) { }

		public event EventHandler<EventArgs> AdOpened;
		public event EventHandler<EventArgs> AdClosing;
		public event EventHandler<EventArgs> AdClosed;

		public void LoadAd(AdRequest request) { }
		public bool IsLoaded() { return false; }
		public void Show() { }
	}
}
