using System.Collections.Generic;
using Facebook.Unity;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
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
	private Dictionary<int, LevelLeaderboard> casualLeaderboards = new Dictionary<int, LevelLeaderboard>();
	private Dictionary<int, LevelLeaderboard> ninjaLeaderboards = new Dictionary<int, LevelLeaderboard>();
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
	/// Asks the game server for the friends board of the level in the mode: the "LevelProgress"
	/// leaderboard, kept apart for each mode and level number of the LevelComplete event.
	/// </summary>
	public void DownloadLevelLeaderboard(string mode, int level) {
		new LeaderboardDataRequest()
			.SetLeaderboardShortCode("LevelProgress.Mode." + mode + ".LevelNumber." + level)
			.SetSocial(true)
			.Send(response => OnLevelLeaderboardResponse(mode, level, response));
	}

	/// <summary>
	/// Keeps the board for the getters. A friend on the board has completed the level, so their
	/// highest completed level in the mode is at least this one.
	/// </summary>
	private void OnLevelLeaderboardResponse(string mode, int level, LeaderboardDataResponse response) {
		if (response.HasErrors) {
			GSEventManager.LeaderboardUpdateFailed(mode, level);
			return;
		}
		bool casual = mode == LevelMode.Casual.ToString();
		bool friendsChanged = false;
		LevelLeaderboard leaderboard = new LevelLeaderboard();
		foreach (_LeaderboardEntry_LevelProgress entry in new LeaderboardDataResponse_LevelProgress(new GSData(response.JSONData)).Data_LevelProgress) {
			ScoreEntry score = new ScoreEntry();
			score.rank = (int?)entry.Rank;
			score.displayName = entry.UserName;
			score.score = entry.Score ?? 0;
			score.facebookId = entry.ExternalIds != null ? entry.ExternalIds.GetString("FB") : null;
			leaderboard.scores.Add(score);

			FriendProfile friend = friendProfiles.Find(f => f.facebookId == score.facebookId);
			if (friend != null && (casual ? friend.hclCasual : friend.hclNinja) < level) {
				if (casual) {
					friend.hclCasual = level;
				} else {
					friend.hclNinja = level;
				}
				friendsChanged = true;
			}
		}
		(casual ? casualLeaderboards : ninjaLeaderboards)[level] = leaderboard;
		GSEventManager.LeaderboardUpdated(mode, level);
		if (friendsChanged) {
			GSEventManager.FriendsListUpdated();
		}
	}

	public LevelLeaderboard CasualLeaderBoardForLevel(int level) {
		LevelLeaderboard leaderboard;
		return casualLeaderboards.TryGetValue(level, out leaderboard) ? leaderboard : null;
	}

	public LevelLeaderboard NinjaLeaderBoardForLevel(int level) {
		LevelLeaderboard leaderboard;
		return ninjaLeaderboards.TryGetValue(level, out leaderboard) ? leaderboard : null;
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
