// Stand-in for Unity's social API (UnityEngine.Social, UnityEngine.SocialPlatforms) and Google
// Play Games (GooglePlayGames.PlayGamesPlatform): no service is here, the local user is never
// authenticated, reports answer false and the achievements screen does not open.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		void Authenticate(Action<bool> callback);
		bool authenticated { get; }
		string id { get; }
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void ShowAchievementsUI();
	}

	/// <summary>The platform with no service behind it.</summary>
	public class OfflinePlatform : ISocialPlatform, ILocalUser
	{
		public ILocalUser localUser { get { return this; } }
		public bool authenticated { get { return false; } }
		public string id { get { return string.Empty; } }
		public void Authenticate(Action<bool> callback) { if (callback != null) callback(false); }
		public void ReportProgress(string achievementID, double progress, Action<bool> callback) { if (callback != null) callback(false); }
		public void ShowAchievementsUI() { }
	}
}

namespace UnityEngine
{
	public static class Social
	{
		static ISocialPlatform active = new OfflinePlatform();
		public static ISocialPlatform Active { get { return active; } set { active = value ?? new OfflinePlatform(); } }
		public static ILocalUser localUser { get { return Active.localUser; } }
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
		public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
	}
}

namespace GooglePlayGames
{
	public class PlayGamesPlatform : OfflinePlatform
	{
		public static PlayGamesPlatform Instance { get; private set; }

		public static PlayGamesPlatform Activate()
		{
			if (Instance == null) Instance = new PlayGamesPlatform();
			UnityEngine.Social.Active = Instance;
			return Instance;
		}
	}
}
