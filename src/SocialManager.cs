using System.Collections.Generic;
using Facebook.Unity;
using Ixtefen;

/// <summary>
/// Keeps the player's Facebook friends and the messages (Facebook requests) friends sent, read from
/// Facebook while the player is logged in; logged out, the lists are empty. Also answers for the
/// friends leaderboards of the levels.
/// </summary>
public class SocialManager {

	public class FriendProfile {
		public string facebookId;
		public string displayName;
		/// <summary>Highest completed level in each mode; 0 while unknown.</summary>
		public int hclCasual;
		public int hclNinja;
	}

	public class ScoreEntry {
		public int? rank;
		public string displayName;
		public long score;
		public string facebookId;
	}

	public class LevelLeaderboard {
		public List<ScoreEntry> scores = new List<ScoreEntry>();
	}

	private static SocialManager _instance;
	public static SocialManager Instance {
		get {
			if (_instance == null) {
				_instance = new SocialManager();
			}
			return _instance;
		}
	}

	public List<FriendProfile> friendProfiles = new List<FriendProfile>();
	public List<ISMessages.Message> messages = new List<ISMessages.Message>();
	/// <summary>GMT seconds of the last messages load.</summary>
	public long messagesLastUpdateTime;

	private bool didInit;

	public void Init() {
		if (didInit) {
			return;
		}
		didInit = true;
		GSEventManager.OnFacebookAuthChange += OnFacebookAuthChange;
	}

	private void OnFacebookAuthChange(bool loggedIn) {
		if (loggedIn) {
			LoadFriends();
			LoadMessages();
		} else {
			friendProfiles.Clear();
			messages.Clear();
			GSEventManager.FriendsListUpdated();
			GSEventManager.MessagesUpdated();
		}
	}

	private void LoadFriends() {
		FB.API("/me/friends?fields=id,name&limit=5000", HttpMethod.GET, (IGraphResult result) => {
			if (!string.IsNullOrEmpty(result.Error)) {
				return;
			}
			List<FriendProfile> profiles = new List<FriendProfile>();
			foreach (IDictionary<string, object> friend in ResultData(result)) {
				FriendProfile profile = new FriendProfile();
				profile.facebookId = friend["id"] as string;
				profile.displayName = friend["name"] as string;
				profiles.Add(profile);
			}
			friendProfiles = profiles;
			GSEventManager.FriendsListUpdated();
		});
	}

	/// <summary>
	/// Reads the requests waiting for the player. Messages already known keep their processing
	/// state.
	/// </summary>
	public void LoadMessages() {
		messagesLastUpdateTime = Utils.GetGMTInSeconds();
		if (!FB.IsLoggedIn) {
			return;
		}
		FB.API("/me/apprequests?fields=id,data,from", HttpMethod.GET, (IGraphResult result) => {
			if (!string.IsNullOrEmpty(result.Error)) {
				return;
			}
			List<ISMessages.Message> loaded = new List<ISMessages.Message>();
			foreach (IDictionary<string, object> request in ResultData(result)) {
				string requestId = request["id"] as string;
				ISMessages.Message message = messages.Find(m => m.requestId == requestId);
				if (message == null) {
					message = ISMessages.Message.FromData(request.ContainsKey("data") ? request["data"] as string : null);
					message.requestId = requestId;
					IDictionary<string, object> from = request.ContainsKey("from") ? request["from"] as IDictionary<string, object> : null;
					if (from != null) {
						message.fromFacebookId = from["id"] as string;
						message.displayName = from["name"] as string;
					}
				}
				if (message.type != ISMessages.MessageType.Unknown) {
					loaded.Add(message);
				}
			}
			messages = loaded;
			GSEventManager.MessagesUpdated();
		});
	}

	/// <summary>
	/// The friends leaderboards are the game server's, and the build reaches no leaderboard
	/// service: a download reports failure and no leaderboard is held.
	/// </summary>
	public void DownloadLevelLeaderboard(string mode, int level) {
		GSEventManager.LeaderboardUpdateFailed(mode, level);
	}

	public LevelLeaderboard CasualLeaderBoardForLevel(int level) {
		return null;
	}

	public LevelLeaderboard NinjaLeaderBoardForLevel(int level) {
		return null;
	}

	/// <summary>The "data" list of a graph answer.</summary>
	private static List<IDictionary<string, object>> ResultData(IGraphResult result) {
		List<IDictionary<string, object>> items = new List<IDictionary<string, object>>();
		if (result.ResultDictionary != null && result.ResultDictionary.ContainsKey("data")) {
			IList<object> data = result.ResultDictionary["data"] as IList<object>;
			if (data != null) {
				foreach (object item in data) {
					IDictionary<string, object> dict = item as IDictionary<string, object>;
					if (dict != null) {
						items.Add(dict);
					}
				}
			}
		}
		return items;
	}
}
