// Stand-in for Unity Ads (UnityEngine.Advertisements): no ad is ever ready; showing one fails.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		public static bool IsReady(string placementId = null) { return false; }

		public static void Show(string placementId = null, ShowOptions options = null)
		{
			if (options != null && options.resultCallback != null) options.resultCallback(ShowResult.Failed);
		}
	}
}
