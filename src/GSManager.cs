/*
 * Keeps a game client in step with a GameSparks backend: it authenticates with a stored user name
 * and password (registering them first if needed), runs a handshake, then sends game events, coin
 * purchases and store receipts. LateUpdate drives this each frame, doing at most one of:
 * authenticating, draining the player's local durable queue, starting the handshake, or refetching
 * game progress after a client error, and it waits out any deadline set by DelayNextUpdate. Coin
 * purchases go through SendHardRequest, one at a time through userData.currentHardRequest, while
 * ordinary events go through SendOrQueueDurableRequest. Unibiller purchases keep their receipts on
 * the user data until validation removes them. Facebook login connects the token to GameSparks and
 * may swap in another player's data through DataManager. The screenLock and waitingForIAPS
 * counters rely on each retain being matched by one release.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using GameSparks.Api.Messages;
using Facebook;
using Facebook.MiniJSON;
using Facebook.Unity;

public class GSManager : MonoBehaviour {

	/// <summary>
	/// Callback for coin purchases; it gets the server response, or an HTResult with a null
	/// response when the request was never sent.
	/// </summary>
	public delegate void HardTransactionCB (HTResult result);

	/// <summary>
	/// Wraps a hard-request response; the constructor sets errorMessageType to -1 and nothing in
	/// this class changes it.
	/// </summary>
	public struct HTResult {
		public LogEventResponse response;
		public int errorMessageType;

		public HTResult (LogEventResponse receivedResponse) {
			response = receivedResponse;
			errorMessageType = -1;
		}
	}

	/// <summary>
	/// Set in Awake, so Instance returns null until then; if more than one component awakes, the
	/// last one wins.
	/// </summary>
	static GSManager _instance = null;
	public static GSManager Instance {
		get {
			return _instance;
		}
	}

	/// <summary>
	/// Unscaled time before which LateUpdate does nothing; -1 means there is no pending delay.
	/// </summary>
	private float nextUpdateMinTime = -1;
	/// <summary>
	/// Stops a second authentication or registration from starting while one is in flight; it also
	/// blocks IAP and account switches.
	/// </summary>
	private bool isAuthenticating = false;
	/// <summary>
	/// Makes NotifyFirstAuthentication raise GSAuthChange(true) at most once.
	/// </summary>
	private bool firstAuthenticationHappened = false;
	/// <summary>
	/// Event subscriptions, the GameSparksUnity component and FB.Init are set up once, even though
	/// Init runs again after a player switch.
	/// </summary>
	private bool didInitOnce = false;


	private UserData _userData = null;


	/// <summary>
	/// True from FBLogout until PollForFBLogoutFinish sees the SDK logged out; the Facebook state
	/// checks treat it as already logged out.
	/// </summary>
	private bool fbIsLoggingOut = false;
	/// <summary>
	/// Remembers a login button press made before Facebook finished initializing.
	/// </summary>
	private bool fbLoginOnInit = false;

	/// <summary>
	/// Backoff in seconds for failed durable requests: it grows by 30 up to 300 and resets to 0 on
	/// success.
	/// </summary>
	private float delayStep = 0;

	/// <summary>
	/// Reference count of screen locks; any value above zero keeps the screen locked.
	/// </summary>
	private int screenLock = 0;

	/// <summary>
	/// Count of store purchases still awaiting a result; RetryReceipts does nothing while it is
	/// above zero.
	/// </summary>
	private int waitingForIAPS = 0;
	/// <summary>
	/// GMT seconds of the last receipt retry batch; 0 lets the first batch through at once.
	/// </summary>
	private long lastReceiptRetryTime = 0;

	/// <summary>
	/// Push ID held back until the handshake completes, then sent by AvailableAndHandshakeComplete.
	/// </summary>
	private string pushIdToSend = null;

	private bool IsGSAvailable() {
		return GS.Available;
	}

	private bool IsGSAuthenticated() {
		return GS.Authenticated;
	}

	/// <summary>
	/// Reads _userData without a null check, so callers need user data to be set first.
	/// </summary>
	public bool IsGSCompletelyReady() {
		return (GS.Available && GS.Authenticated && _userData.handshakeComplete);
	}

	/// <summary>
	/// Allowed only when nothing is pending: neither GameSparks' durable queue nor the local one,
	/// no hard request and no progress fetch. The null check comes first because
	/// IsGSCompletelyReady reads _userData.
	/// </summary>
	private bool CanRequestGameProgress() {
		if (_userData != null &&
			IsGSCompletelyReady () &&
			GS.DurableQueueCount == 0 &&
			_userData.durableRequestQueue.Count () == 0 &&
			_userData.currentHardRequest == null &&
			!_userData.gettingGameProgress) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Same as CanRequestGameProgress except that a progress fetch already running does not block a
	/// receipt retry.
	/// </summary>
	private bool CanRetryReceipts() {
		if (_userData != null &&
			IsGSCompletelyReady () &&
			GS.DurableQueueCount == 0 &&
			_userData.durableRequestQueue.Count () == 0 &&
			_userData.currentHardRequest == null) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// WaitAndSendHardRequest passes false because its own request is already stored in
	/// currentHardRequest. A pending timeout recovery blocks hard requests either way.
	/// </summary>
	public bool CanMakeHardRequests (bool checkCurrentHardRequest) {
		if (_userData != null) {
			if (checkCurrentHardRequest && _userData.currentHardRequest != null) {
				return false;
			}
			if (IsGSCompletelyReady () &&
				GS.DurableQueueCount == 0 &&
				_userData.durableRequestQueue.Count () == 0 &&
				!_userData.needsToRecoverFromTimeOut) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The strictest gate: it also needs no stored unprocessed purchases and no authentication in
	/// flight, so a new purchase waits until earlier receipts are validated or dropped.
	/// </summary>
	public bool CanMakeIAP () {
		if (_userData != null &&
			IsGSCompletelyReady () &&
			GS.DurableQueueCount == 0 &&
			_userData.durableRequestQueue.Count () == 0 &&
			_userData.currentHardRequest == null &&
			!_userData.needsToRecoverFromTimeOut &&
			_userData.UnprocessedPurchaseCount () == 0 &&
			!isAuthenticating) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Gates Facebook login, which may replace the current player, so every queue and any hard
	/// request must be empty first.
	/// </summary>
	public bool CanSwitchAccounts() {
		if (_userData != null &&
			IsGSCompletelyReady () &&
			GS.DurableQueueCount == 0 &&
			_userData.durableRequestQueue.Count () == 0 &&
			_userData.currentHardRequest == null &&
			!isAuthenticating) {
			return true;
		}
		return false;
	}

	public void DebugButtonPressed() {
	}

	/// <summary>
	/// Reads _userData directly, so it needs user data to be set.
	/// </summary>
	public string GSDebugString() {
		string retVal = "GSAvailable: " + GS.Available +
			", GSAuthenticated: " + GS.Authenticated +
			" HandShakeComplete: " + _userData.handshakeComplete;
		retVal += ", Attempting handshake: " + _userData.attemptingHandShake + ", User data durable request queue count: " + _userData.durableRequestQueue.Count () +
			", GSDurable count: " + GS.DurableQueueCount + ", GSNonDurableCount: " + GS.RequestQueueCount +
			", Needs to recover from timeout: " + _userData.needsToRecoverFromTimeOut;
		retVal += "Current hard request: " + _userData.currentHardRequest;
		retVal += "Num receipts: " + _userData.UnprocessedPurchaseCount();
		return retVal;
	}
		
	/// <summary>
	/// status is false when the app resumes, and only then is app activation reported to Facebook.
	/// </summary>
	void OnApplicationPause (bool status) {
		if (!status) {
			FBMessenger.AppEventActivateApp ();
		}
	}

	/// <summary>
	/// Retrying here is cheap: RetryReceipts throttles itself to one batch per 150 seconds.
	/// </summary>
	public void OnLoadingScene () {
		RetryReceipts ();
	}
		
	public UserData userData {
        get {
			return _userData;
		}
	}

	void Awake () {
		_instance = this;
	}

	/// <summary>
	/// A null argument is ignored. The first call subscribes to Unibiller's purchase events, hooks
	/// GameSparks availability, adds the GameSparksUnity component if it is missing, and starts
	/// Facebook init. Later calls with other user data, as after a Facebook player switch, only
	/// swap the data and authenticate if GameSparks is connected but not yet authenticated.
	/// </summary>
	public void Init (UserData userData) {
		if (userData == null) {
			return;
		}
		if (!didInitOnce) {
			didInitOnce = true;

			SocialManager.Instance.Init ();

			Unibiller.onPurchaseFailed += OnPurchaseFailed;
			Unibiller.onPurchaseCompleteEvent += OnPurchaseCompleted;
			Unibiller.onPurchaseDeferred += OnPurchaseDeferred;

			// Can fire many times as the connection drops and comes back; each time runs the
			// checks below again.
			GS.GameSparksAvailable = delegate(bool available) { 
				GameSparksAvailableChanged (available);
			};
			if (!gameObject.GetComponent<GameSparksUnity> ()) {
				gameObject.AddComponent<GameSparksUnity> ();
			}

			FB.Init (OnFacebookInitResult, OnFacebookHideUnity);
		}

		if (_userData != userData) {
			_userData = userData;
			if (IsGSAvailable () && !IsGSAuthenticated ()) {
				UserNameAuthenticate ();
			}
		}
	}


	/// <summary>
	/// The status argument is not used; availability is read from GS.Available again. Login
	/// availability is broadcast whether GameSparks came up or went down.
	/// </summary>
	void GameSparksAvailableChanged (bool status) {
		if (IsGSAvailable ()) {
			if (!IsGSAuthenticated ()) {
				UserNameAuthenticate ();
			} else {
				NotifyFirstAuthentication ();
			}
			// On reconnecting after the handshake, a push ID queued while offline gets sent.
			if (_userData != null && _userData.handshakeComplete) {
				AvailableAndHandshakeComplete ();
			}
		}
		CheckFacebookLoginBecamePossible ();
	}

	private void NotifyFirstAuthentication () {
		if (IsGSAuthenticated () && !firstAuthenticationHappened) {
			firstAuthenticationHappened = true;
			GSEventManager.GSAuthChange (true);
		}
	}

	void GSUserNameAuthenticatedWithResponse (GSTypedResponse response) {
		GSEventManager.GSAuthChange (true);
	}

	/// <summary>
	/// With a registered user name it authenticates; otherwise it registers the stored credentials
	/// under the display name "guest_name". A registration error of "TAKEN" counts as success, so
	/// authentication follows with the same credentials. Each failure delays LateUpdate by 15
	/// seconds, and LateUpdate calls this again once the delay ends.
	/// </summary>
	void UserNameAuthenticate() {
		if (isAuthenticating) {
			return;
		}
		if (_userData != null) {
			if (_userData.didRegisterUserName) {
				isAuthenticating = true;
				new AuthenticationRequest ().SetUserName (_userData.userName).SetPassword (_userData.password).Send ((response) => {
					this.GSUserNameAuthenticatedWithResponse (response);
					isAuthenticating = false;
				}, (response) => {
					Debug.LogWarning ("auth fail: " + response.JSONString);
					// Without this delay LateUpdate would retry on the very next frame.
					DelayNextUpdate (15);
					isAuthenticating = false;
				});
			} else if (_userData.userName != null && _userData.password != null) {
				isAuthenticating = true;
				new RegistrationRequest ().SetUserName (_userData.userName).SetPassword (_userData.password)
                           .SetDisplayName ("guest_name").Send ((response) => {
					RegistrationSuccess ();
				}, (response) => {
					string errorMsg = response.Errors.GetString ("USERNAME");
					if (errorMsg == "TAKEN") {
						RegistrationSuccess ();
					} else {
						Debug.LogWarning ("UserName register response error: " + response.JSONString);
						DelayNextUpdate (15);
						isAuthenticating = false;
					}
				});
			}
		}
	}

	/// <summary>
	/// isAuthenticating must be cleared before the call below, or the guard in UserNameAuthenticate
	/// would return at once and never authenticate.
	/// </summary>
	void RegistrationSuccess() {
		_userData.didRegisterUserName = true;
		isAuthenticating = false;
		UserNameAuthenticate ();
	}


	/// <summary>
	/// Needs GameSparks authenticated and CanSwitchAccounts, because the Facebook connect can move
	/// the client onto another player.
	/// </summary>
	public bool IsFacebookLoginPossible() {
		return FB.IsInitialized && !FB.IsLoggedIn && GS.Available && GS.Authenticated &&
			!fbIsLoggingOut && CanSwitchAccounts();
	}

	public bool IsFacebookLogoutPossible() {
		return FB.IsInitialized && FB.IsLoggedIn && !fbIsLoggingOut;
	}

	public bool IsFacebookLoggedIn() {
		return FB.IsInitialized && FB.IsLoggedIn && !fbIsLoggingOut;
	}


	/// <summary>
	/// Fires the event every time, whether or not the value changed.
	/// </summary>
	private void CheckFacebookLoginBecamePossible() {
		if (IsFacebookLoginPossible ()) {
			GSEventManager.FacebookLoginPossibleChanged (true);
		} else {
			GSEventManager.FacebookLoginPossibleChanged (false);
		}
	}

	/// <summary>
	/// Checks every half second until the SDK reports the logout, then clears the flag and
	/// broadcasts the new login state.
	/// </summary>
	IEnumerator PollForFBLogoutFinish() {
		while (FB.IsLoggedIn) {
			yield return new WaitForSeconds (0.5f);
		}
		fbIsLoggingOut = false;
		GSEventManager.FacebookLoginPossibleChanged (IsFacebookLoginPossible ());
	}

	/// <summary>
	/// The flag is set before broadcasting, so listeners already see the user as logged out while
	/// the SDK logout is still in progress.
	/// </summary>
	void FBLogout() {
		fbIsLoggingOut = true;
		GSEventManager.FacebookLoginPossibleChanged (IsFacebookLoginPossible ());
		GSEventManager.FacebookAuthChange (IsFacebookLoggedIn ());
		FB.LogOut ();
		StartCoroutine (PollForFBLogoutFinish ());
	}


	/// <summary>
	/// The screen lock taken here is released by FacebookLoginSuccess or FacebookLoginFailed,
	/// including when init later fails with a login pending.
	/// </summary>
	public void UserPressedFacebookLogInButton() {
		ScreenLockRetain ();
		if (FB.IsInitialized) {
			AttemptFBLogin ();
		} else {
			fbLoginOnInit = true;
		}
	}

	public void UserPressedFacebookLogOutButton() {
		FBLogout ();
	}


	/// <summary>
	/// A Facebook session left over from launch is logged out when there is no user data, no stored
	/// facebookId, or that ID does not contain the current token's user ID.
	/// </summary>
	private void OnFacebookInitResult() {
		if (FB.IsInitialized) {
			FBMessenger.AppEventActivateApp ();

			if (FB.IsLoggedIn) {
				bool needsToLogOut = false;
				if (_userData == null) {
					needsToLogOut = true;
				} else if (_userData.facebookId == null) {
					needsToLogOut = true;
				} else if (!_userData.facebookId.Contains (AccessToken.CurrentAccessToken.UserId)) {
					needsToLogOut = true;
				}

				if (needsToLogOut) {
					FBLogout ();
				}
			}

			// A login pressed before init runs now; otherwise only the login availability is
			// broadcast.
			if (fbLoginOnInit) {
				fbLoginOnInit = false;
				AttemptFBLogin ();
			} else {
				CheckFacebookLoginBecamePossible ();
            }
		} else {
			if (fbLoginOnInit) {
				FacebookLoginFailed (false);
				fbLoginOnInit = false;
			}
		}
    }


    private void AttemptFBLogin () {
        StartCoroutine (CallFBLogin());
    }

    /// <summary>
    /// Polls every 0.25 seconds for up to 5 seconds (20 polls) for the account-switch conditions,
    /// then fails the login if they still don't hold.
    /// </summary>
    IEnumerator CallFBLogin () {
        float timeWaited = 0.0f;

        while (!CanSwitchAccounts () && timeWaited < 5.0f) {
            timeWaited += 0.25f;
            yield return new WaitForSeconds (0.25f);
        }

        if (CanSwitchAccounts () && IsFacebookLoginPossible ()) {
            var permissions = new List<string> () { "email,user_friends" };
            FB.LogInWithReadPermissions (permissions, OnFacebookLoginResult);
        } else {
            FacebookLoginFailed (false);
        }
    }

	/// <summary>
	/// Success is judged by FB.IsLoggedIn, not by fbResult. A random user name and password go
	/// along as script data. Linking is skipped when this player already has a Facebook account
	/// linked, and SwitchIfPossible lets the server answer with a different player.
	/// </summary>
	private void OnFacebookLoginResult(IResult fbResult) {
		if (FB.IsLoggedIn) {
			Dictionary<string, object> data = new Dictionary<string, object> (1);
			data ["userName"] = Ixtefen.Utils.RandomUserName ();
			data ["password"] = Ixtefen.Utils.RandomPassword ();

			new FacebookConnectRequest ()
				.SetAccessToken (AccessToken.CurrentAccessToken.TokenString)
				.SetScriptData (new GSRequestData (data))
				.SetSyncDisplayName (true)
				.SetDoNotLinkToCurrentPlayer (_userData.HasLinkedFBAccount ())
				.SetSwitchIfPossible (true)
				.Send ((response) => {
				GSFacebookAuthenticationResponse (response);
			});
		} else {
			FacebookLoginFailed (false);
		}
	}

	/// <summary>
	/// The handler sees errors only through HasErrors. If the server returns a different player,
	/// DataManager switches and Init installs the new data. didRegisterUserName is then set on
	/// whichever data is current, so later authentication skips registration.
	/// </summary>
	void GSFacebookAuthenticationResponse(GSTypedResponse response) {
		if (response.HasErrors) {
			Debug.LogWarning ("GSFacebookConnectResponseErrors: " + (response.Errors != null ? response.Errors.JSON : String.Empty));
			FacebookLoginFailed (true);
		} else {
			ServerData serverData = new ServerData ();
			serverData.InitWithResponse (response);
			if (serverData.playerId != _userData.playerId) {
				UserData newUserData = DataManager.Instance.SwitchPlayer(serverData.playerId, serverData);
				Init(newUserData);
			} else {
                IngestServerData(serverData);
			}

			_userData.didRegisterUserName = true;

			FacebookLoginSuccess ();
		}
	}

	private void FacebookLoginSuccess() {
		GSEventManager.FacebookAuthChange (true);
		ScreenLockRelease ();
	}

	/// <summary>
	/// Passed true only when GameSparks rejected the connect, so the Facebook session is dropped to
	/// match.
	/// </summary>
	private void FacebookLoginFailed(bool logoutFromFacebook) {
		if (logoutFromFacebook) {
			FBLogout();
		}
		GSEventManager.FacebookAuthChange (false);
		ScreenLockRelease ();
    }

    void OnFacebookHideUnity(bool isGameShown) { }



	/// <summary>
	/// A response is accepted only while the local player is still the "guest" placeholder or
	/// matches the server's player ID, so a reply meant for a player switched away from is ignored;
	/// responses with errors are ignored here too.
	/// </summary>
	void HandShakeResponseReceived(GSTypedResponse handshakeResponse) {
		if (_userData != null) {
			ServerData serverData = new ServerData ();
			serverData.InitWithResponse (handshakeResponse);

			if (_userData.playerId == "guest" || serverData.playerId == _userData.playerId) {
				if (!handshakeResponse.HasErrors) {
					SessionDataManager.Instance.CheckResponseForSessionData (handshakeResponse);
					
					_userData.handshakeComplete = true;
					_userData.needsToRecoverFromTimeOut = false;
                    IngestServerData(handshakeResponse);
					HandShakeData handShakeData = new HandShakeData ();
					handShakeData.InitWithResponse (handshakeResponse);
					IngestHandShakeData (handShakeData);
					GSEventManager.HandShakeCompleted (true);
				}
			}
		}

	}

	/// <summary>
	/// Timeout recovery ends only when the progress belongs to the current player.
	/// </summary>
	void GetGameProgressResponseReceived(GSTypedResponse response) {
		if (_userData != null) {
			ServerData serverData = new ServerData ();
			serverData.InitWithResponse (response);

			if (serverData.playerId == _userData.playerId) {
				_userData.needsToRecoverFromTimeOut = false;
                IngestServerData(response);
			}
		}
	}

	/// <summary>
	/// Returns false and does nothing if not allowed. While in flight the fetch occupies
	/// currentHardRequest, so hard requests and IAP wait. Both outcomes clear the flags, and a
	/// failure also delays LateUpdate by 15 seconds.
	/// </summary>
	public bool GetGameProgress () {
		if (CanRequestGameProgress()) {
			_userData.gettingGameProgress = true;

			var request = new LogEventRequest_GetGameProgress ();
			_userData.currentHardRequest = request;
			request.Send ((successResponse) => {
				_userData.currentHardRequest = null;
				GetGameProgressResponseReceived(successResponse);
				_userData.gettingGameProgress = false;
				}, (failResponse) => {
					DelayNextUpdate(15);
					_userData.currentHardRequest = null;
					_userData.gettingGameProgress = false;
			});
			return true;
		}

		return false;
	}

	/// <summary>
	/// Sends the client's data, settings and level versions, app and build versions, device data
	/// and language. It is non-durable, so a failure is reported at once: LateUpdate retries after
	/// 10 seconds because handshakeComplete is still false. On success a queued push ID is sent.
	/// </summary>
	void StartHandshake () {
		if (_userData != null) {
			_userData.attemptingHandShake = true;
			var request = new LogEventRequest_HandShake();
			request.Set_Region(RegionString())
				.Set_Platform(PlatformString())
				.Set_CurrentDataVersionInt(GetDataVersionInt())
				.Set_SettingsVersionInt(GetSettingsVersion())
				.Set_LevelsVersionInt(GetLevelsVersionInt())
				.Set_AppVersion(GetAppVersion())
				.Set_BuildNumber(GetBuildNumber())
				.Set_DeviceData(GetDeviceData ())
				.Set_PlayerId(_userData.playerId)
				.Set_LanguageCode(GetLanguageCode())
				.SetDurable(false);

			request.Send((successResponse) => {
				HandShakeResponseReceived(successResponse);
				_userData.attemptingHandShake = false;
				_userData.handshakeComplete = true;
				CheckFacebookLoginBecamePossible ();
				AvailableAndHandshakeComplete ();
			}, (failResponse) => {
				_userData.attemptingHandShake = false;
				DelayNextUpdate(10);
			});
		}
	}

	/// <summary>
	/// For example, a priceDataVersion of 12 gives "V12"; every purchase and usage event sends this
	/// string.
	/// </summary>
	public string GetDataVersion() {
		return "V" + GetDataVersionInt ().ToString ();
	}

	public int GetLevelsVersionInt () {
		return DataManager.Instance.levelDataVersion;
	}

	public int GetDataVersionInt() {
		return DataManager.Instance.priceDataVersion;
	}

	public int GetSettingsVersion () {
		return DataManager.Instance.settingsVersion;
	}

	public string GetAppVersion() {
		return BundleInfo.version;
	}

	public long GetBuildNumber() {
		return BundleInfo.buildNumber;
	}

	public string GetLanguageCode() {
		return I2.Loc.LocalizationManager.CurrentLanguageCode;
	}
		
	/// <summary>
	/// Identifies the device by Unity's unique identifier, model and device type.
	/// </summary>
	public GSRequestData GetDeviceData() {
		GSRequestData deviceData = new GSRequestData ();
		deviceData.AddString ("deviceId", SystemInfo.deviceUniqueIdentifier);
		deviceData.AddString ("deviceModel", SystemInfo.deviceModel);
		deviceData.AddString ("deviceType", SystemInfo.deviceType.ToString ());
		return deviceData;
	}

	string RegionString() {
		return "WW";
	}

	/// <summary>
	/// Any platform other than Android or iOS reports "Unknown".
	/// </summary>
	string PlatformString() {
        if (Application.platform == RuntimePlatform.Android) {
            return "Android";

        } else if (Application.platform == RuntimePlatform.IPhonePlayer) {
            return "IOS";
        }
        return "Unknown";
	}

    /// <summary>
    /// Session data is checked before the server data is parsed and applied.
    /// </summary>
    private void IngestServerData (GSTypedResponse response) {
        SessionDataManager.Instance.CheckResponseForSessionData(response);

        ServerData serverData = new ServerData ();
        serverData.InitWithResponse (response);
        IngestServerData (serverData);
    }

    /// <summary>
    /// Invalid server data is dropped, leaving the user data unchanged.
    /// </summary>
    private void IngestServerData (ServerData serverData) {
        if (serverData.valid) {
            _userData.IngestServerData (serverData);
        }
    }

    private void IngestHandShakeData (HandShakeData handShakeData) {
        if (handShakeData.valid) {
            DataManager.Instance.IngestHandShakeData (handShakeData);
        }
    }




	/// <summary>
	/// Keeps the later of the current and new deadlines. For example, at time 100 with a deadline
	/// of 120, a delay of 10 leaves 120 while a delay of 30 sets 130. Unscaled time is used, so a
	/// timeScale of zero does not stall the deadline.
	/// </summary>
	void DelayNextUpdate(float delayTime) {
		nextUpdateMinTime = Mathf.Max (nextUpdateMinTime, Time.unscaledTime + delayTime);
	}

	void ResetUpdateMinTime() {
		nextUpdateMinTime = -1;
	}

	/// <summary>
	/// Does at most one thing per frame, in priority order; once a deadline has passed it is reset
	/// to -1 before continuing.
	/// </summary>
	void LateUpdate () {
		if (_userData != null) {
			if (nextUpdateMinTime >= 0) {
				if (Time.unscaledTime < nextUpdateMinTime) {
					return;
				} else {
					ResetUpdateMinTime ();
				}
			}
			if (GS.Available && !GS.Authenticated && !isAuthenticating) {
				UserNameAuthenticate ();
			} else if (GS.Available && GS.Authenticated &&
				_userData.durableRequestQueue.Count () > 0 && GS.DurableQueueCount == 0) {
				var request = _userData.durableRequestQueue.Pop ();

				request.SetDurable (true);
				request.Send (successResponse => {
					delayStep = 0;
					if (request.storedResponseAction != null) {
						request.storedResponseAction (successResponse);
					}
				}, failResponse => {
					// Backoff goes 30, 60, 90 and so on up to 300 seconds; a failure without
					// errors adds no delay.
					if (failResponse.HasErrors) {
						delayStep = Mathf.Min (300, delayStep + 30);
						DelayNextUpdate (delayStep);
					}
				});
			} else if (!_userData.handshakeComplete && _userData.durableRequestQueue.Count () == 0 &&
				GS.DurableQueueCount == 0) {
				if (!_userData.attemptingHandShake && IsGSAuthenticated()) {
					StartHandshake ();
				}
			} else if (IsGSCompletelyReady() && _userData.needsToRecoverFromTimeOut && 
				CanRequestGameProgress()) {
				GetGameProgress ();
			}
		}
	}

	void HardRequestShortDataResponseReceived (GSTypedResponse response) {
        IngestServerData(response);
	}

	void HardRequestFailedWithResponse (HTResult result) {
		GSTypedResponse response = result.response;
		if (response != null) {
			IDictionary<string, object> data = response.JSONData;
			object value;
            if (data.TryGetValue ("@class", out value) && (string)value == "ClientError") {
				if (_userData != null) {
					_userData.needsToRecoverFromTimeOut = true;
				}
				Debug.Log("Client error!");
			}
		}
	}


	/// <summary>
	/// Broadcasts on every retain and release, not only when the locked state changes.
	/// </summary>
	void UpdateScreenLock() {
		if (screenLock > 0) {
			GSEventManager.ScreenLock ();
		} else {
			GSEventManager.ScreenUnlock ();
		}
	}
		
	private void ScreenLockRetain() {
		++screenLock;
		UpdateScreenLock ();
	}

	private void ScreenLockRelease() {
		--screenLock;
		UpdateScreenLock ();
	}

	public bool IsScreenLocked() {
		return screenLock > 0;
	}

	/// <summary>
	/// Each purchase counts once toward the in-flight total and holds one screen lock;
	/// ReduceWaitingForIAPS undoes both.
	/// </summary>
	private void WaitForIAPS () {
		++waitingForIAPS;
		ScreenLockRetain ();
	}

	private void ReduceWaitingForIAPS () {
		--waitingForIAPS;
		ScreenLockRelease ();
	}

	/// <summary>
	/// A null price becomes "Unknown". On Android the receipt is a JSON object whose "json" and
	/// "signature" fields become the signed data and signature, and the whole receipt also goes
	/// into script data. iOS sends the receipt as is, with sandbox off. Both are non-durable. On
	/// any other platform nothing is sent and neither callback runs.
	/// </summary>
	public void SendVerifyReceiptRequest (string receipt, string price, string uniformId,
		Action<BuyVirtualGoodResponse> successCallback, Action<BuyVirtualGoodResponse> failCallback) {
		if (price == null) {
			price = "Unknown";
		}

		if (Application.platform == RuntimePlatform.Android) {
			GooglePlayBuyGoodsRequest request = new GooglePlayBuyGoodsRequest ();
			var dict = Json.Deserialize (receipt) as Dictionary<string, object>;
			request.SetSignedData ((String)dict ["json"]);
			request.SetSignature ((String)dict ["signature"]);
			GSRequestData requestData = new GSRequestData ();
			requestData.AddString ("receipt", receipt);
			requestData.AddString ("price", price);
			requestData.AddString ("uniformId", uniformId);
			request.SetScriptData (requestData);
			request.SetDurable (false);
			request.Send (successCallback, failCallback);

		} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
			IOSBuyGoodsRequest request = new IOSBuyGoodsRequest ();
			GSRequestData requestData = new GSRequestData ();
			requestData.AddString ("price", price);
			requestData.AddString ("uniformId", uniformId);
			request.SetScriptData (requestData);
			request.SetReceipt (receipt);
			request.SetSandbox (false);
			request.SetDurable (false);
			request.Send (successCallback, failCallback);
		}
	}



	/// <summary>
	/// Returns false with no side effects if not allowed. Otherwise a lock is taken before the
	/// store starts; it is released by Unibiller's deferred or failed events or by the receipt
	/// validation result.
	/// </summary>
	public bool MakeIAP(string inAppId) {
		if (Unibiller.Initialised && _userData != null && CanMakeIAP()) {
			WaitForIAPS ();
			PurchasableItem item = Unibiller.GetPurchasableItemById (inAppId);
			Unibiller.initiatePurchase (item, string.Empty);
			return true;
		}
		return false;
	}

	/// <summary>
	/// The purchase is built from the store event, announced, and then processed as a first
	/// attempt, which stores it on the user data.
	/// </summary>
	public void IAPReceiptReceived (Unibill.PurchaseEvent e) {
		string receipt = e.Receipt;
		PurchasableItem purchasedItem = e.PurchasedItem;
		string transactionId = e.TransactionId;
		string unibillId = purchasedItem.Id;

		DLPurchase purchase = new DLPurchase (unibillId, receipt, transactionId, purchasedItem.localizedPriceString, purchasedItem.isoCurrencySymbol);
		GSEventManager.IAPReceiptReceived (purchase);
		ProcessReceipt (purchase, false);
	}

	/// <summary>
	/// The price text joins the localized price and currency code, for example "$0.99" and "USD"
	/// give "$0.99 USD". A first attempt stores the purchase before sending, so a failed validation
	/// leaves it for RetryReceipts. Retries neither store it again nor raise validation events.
	/// </summary>
	private void ProcessReceipt (DLPurchase purchase, bool isRetry) {
		if (_userData != null) {
			string receipt = purchase.receipt;
			string uniformId = purchase.unibillId;
			string price = purchase.localizedPriceString + " " + purchase.currencyCode;
			if (!isRetry) {
				_userData.AddDLPurchase (purchase);
			}
			SendVerifyReceiptRequest (receipt, price, uniformId, (response) => {
				ReceiptValidationSuccess (response);
				if (!isRetry) {
					GSEventManager.IAPValidationSuccess (purchase);
				}
				}, (response) => {
					ReceiptValidationFailed (response);
					if (!isRetry) {
						GSEventManager.IAPValidationFail (purchase);
					}
			});
		} else {
			Debug.LogError ("ProcessReceipt called with no valid _userData!");
		}
	}

	/// <summary>
	/// The server's "DLL_IAP_ERROR" wins: "REMOVE" drops the receipt, while "TRY_AGAIN" or any
	/// other value keeps it. Without it, "verificationError" is read as a number or a numeric
	/// string, with an unparseable string read as 0. Android drops on 2 or 5; other platforms drop
	/// on 1, 2 or 5. For example, "1" as a string is parsed to 1 and is dropped on iOS but kept on
	/// Android. Kept receipts are retried later. The count and lock are released in every case,
	/// even for a null response.
	/// </summary>
	public void ReceiptValidationFailed (GSTypedResponse response) {
		if (response != null && response.HasErrors && response.Errors != null) {
			string errorMessageString = response.Errors.GetString ("DLL_IAP_ERROR");
			bool shouldRemoveReceipt = false;

			if (!String.IsNullOrEmpty (errorMessageString)) {
				if (errorMessageString == "TRY_AGAIN") {
					shouldRemoveReceipt = false;
				} else if (errorMessageString == "REMOVE") {
					shouldRemoveReceipt = true;
				}
			} else {
				int? verificationError = response.Errors.GetInt ("verificationError");
				int verificationErrorId = 0;
				if (verificationError == null) {
					string tmpVerificationError = response.Errors.GetString ("verificationError");
					verificationErrorId = 0;
					if (tmpVerificationError != null) {
						try {
							verificationErrorId = System.Xml.XmlConvert.ToInt32 (tmpVerificationError);
						} catch (Exception) {
							verificationErrorId = 0;
						}
					}
				} else {
					verificationErrorId = (int)verificationError;
				}

				if (Application.platform == RuntimePlatform.Android) {
					if (verificationErrorId == 2 || verificationErrorId == 5) {
						shouldRemoveReceipt = true;
					}
				} else {
					if (verificationErrorId == 1 || verificationErrorId == 2 || verificationErrorId == 5) {
						shouldRemoveReceipt = true;
					}
				}
			}

			// The receipt to remove is found through the "receipt" value in the response's script
			// data.
			if (shouldRemoveReceipt) {
				GSData scriptData = response.ScriptData;
				string receipt = scriptData.GetString ("receipt");
				if (_userData != null) {
					_userData.RemoveReceipt (receipt);
				}
			}
		}
		ReduceWaitingForIAPS ();
	}

	/// <summary>
	/// Removes the stored receipt, applies any server data in the response, and releases the
	/// purchase count and lock.
	/// </summary>
	public void ReceiptValidationSuccess (BuyVirtualGoodResponse response) {
		GSData scriptData = response.ScriptData;
		string receipt = scriptData.GetString ("receipt");
		_userData.RemoveReceipt (receipt);
        IngestServerData(response);
		ReduceWaitingForIAPS ();
	}

	void OnPurchaseCompleted (Unibill.PurchaseEvent e) {
		IAPReceiptReceived (e);
	}

	/// <summary>
	/// A deferred purchase gives no receipt now, so its count and lock are released right away.
	/// </summary>
	void OnPurchaseDeferred (PurchasableItem item) {
		ReduceWaitingForIAPS ();
	}

	void OnPurchaseFailed (Unibill.PurchaseFailedEvent failedEvent) {
		ReduceWaitingForIAPS ();
	}

	/// <summary>
	/// Runs only with unprocessed purchases stored, more than 150 seconds since the last batch,
	/// nothing pending and no purchase in flight. For example, with the last batch at 1000, a call
	/// at 1150 is skipped and one at 1151 goes. The purchases are copied first, so removals by the
	/// validation callbacks do not change the collection being enumerated.
	/// </summary>
	public void RetryReceipts() {
		if (_userData != null && _userData.UnprocessedPurchaseCount () > 0  &&
			(Ixtefen.Utils.GetGMTInSeconds() - lastReceiptRetryTime) > 150 &&
			CanRetryReceipts() && waitingForIAPS <= 0) {
			lastReceiptRetryTime = Ixtefen.Utils.GetGMTInSeconds ();
			List<DLPurchase> purchases = new List<DLPurchase> (_userData.UnprocessedPurchaseCount ());
			foreach (DLPurchase tmpReceipt in _userData.UnprocessedPurchases()) {
				purchases.Add (tmpReceipt);
			}
			foreach (DLPurchase tmpPurchase in purchases) {
				ProcessReceipt (tmpPurchase, true);
			}
		}
	}

	void AvailableAndHandshakeComplete() {
		if (pushIdToSend != null) {
			SendPushRegistration (pushIdToSend);
			pushIdToSend = null;
		}
	}

	/// <summary>
	/// Sends now if ready; otherwise only the latest pending ID is kept.
	/// </summary>
	public void RegisterPushId(string pushId) {
		if (IsGSCompletelyReady ()) {
			SendPushRegistration (pushId);
		} else {
			pushIdToSend = pushId;
		}
	}

	/// <summary>
	/// Sent without a callback, so the result is not checked.
	/// </summary>
	void SendPushRegistration (string pushId) {
		var request = new PushRegistrationRequest ();
		request.SetPushId (pushId);
		request.Send (null);
	}

	/// <summary>
	/// Analytics status 1 here and 0 in UserHasNoEnergy, sent directly and never queued.
	/// </summary>
	public void UserNowHasEnergy() {
		LogEventRequest_AnalyticStatusChange request = new LogEventRequest_AnalyticStatusChange ();
		request.Set_EnergyStatus (1);
		request.Send (null);
	}

	public void UserHasNoEnergy() {
		LogEventRequest_AnalyticStatusChange request = new LogEventRequest_AnalyticStatusChange ();
		request.Set_EnergyStatus (0);
		request.Send (null);
	}

	/// <summary>
	/// Returns false with no lock taken if a hard request is already pending. Otherwise the slot
	/// and a screen lock are taken at once, so a second call returns false, and every path in
	/// WaitAndSendHardRequest releases both. It reads _userData without a check.
	/// </summary>
	bool SendHardRequest(IDictionary<string, object> data, HardTransactionCB successCB, HardTransactionCB failCB) {
		if (_userData.currentHardRequest != null) {
			return false;
		}

		ScreenLockRetain ();

		var request = new ISRequests.BKLogEventRequest (data);
		_userData.currentHardRequest = request;

		StartCoroutine (WaitAndSendHardRequest (request, successCB, failCB));

		return true;
	}

	/// <summary>
	/// Waits frame by frame for up to 3 real seconds for the send conditions, passing false because
	/// this request already occupies currentHardRequest. It sends non-durably, so a failure reaches
	/// failCB at once. If the conditions never hold, it fails locally with a null response. Both
	/// callbacks are invoked without null checks, and the slot is cleared before them so they can
	/// start a new hard request; the lock is released last.
	/// </summary>
	IEnumerator WaitAndSendHardRequest (ISRequests.BKLogEventRequest request, HardTransactionCB successCB, HardTransactionCB failCB) {
		float waitStartTime = Time.realtimeSinceStartup;
		while (!CanMakeHardRequests (false) && (Time.realtimeSinceStartup - waitStartTime) < 3.0f) {
			yield return null;
		}

		if (CanMakeHardRequests (false)) {
			request.SetDurable (false);
			request.Send (successResponse => {
				_userData.currentHardRequest = null;
				HardRequestShortDataResponseReceived (successResponse);
				successCB.Invoke (new HTResult(successResponse));
				ScreenLockRelease ();
			}, failResponse => {
				_userData.currentHardRequest = null;
				HTResult failResult = new HTResult(failResponse);
				HardRequestFailedWithResponse (failResult);
				failCB.Invoke (failResult);
				ScreenLockRelease ();
			});
		} else {
			_userData.currentHardRequest = null;
			HTResult failResult = new HTResult(null);
			HardRequestFailedWithResponse (failResult);
			failCB.Invoke (failResult);
			ScreenLockRelease ();
		}
	}




	/// <summary>
	/// Each coin purchase builds a typed request only for its JSON, which SendHardRequest resends
	/// as a generic log event; the return value is false when another hard request is pending.
	/// </summary>
	public bool BuyBoosterWithHardCoins(string boosterName, int numBoosters, int hCost, HardTransactionCB successCB, HardTransactionCB failCB) {
		LogEventRequest_BuyBoosterH request = new LogEventRequest_BuyBoosterH ();
		request.Set_DataVersion (GetDataVersion());
		request.Set_BName (boosterName);
		request.Set_BAmount (numBoosters);
		request.Set_HCost (hCost);

		return SendHardRequest(request.JSONData, successCB, failCB);
	}

	public bool BuyEnergyRefillWithHardCoins (int hCost, HardTransactionCB successCB, HardTransactionCB failCB) {
		LogEventRequest_BuyEnergyRefillH request = new LogEventRequest_BuyEnergyRefillH ();
		request.Set_DataVersion (GetDataVersion());
		request.Set_HCost (hCost);

		return SendHardRequest (request.JSONData, successCB, failCB);
	}

	public bool BuyEnergySlotWithHardCoins (int numSlots, int hCost, HardTransactionCB successCB, HardTransactionCB failCB) {
		LogEventRequest_BuyEnergySlotH request = new LogEventRequest_BuyEnergySlotH ();
		request.Set_DataVersion (GetDataVersion());
		request.Set_NumSlots (numSlots);
		request.Set_HCost (hCost);
		return SendHardRequest (request.JSONData, successCB, failCB);
	}

	public bool BuyRoadBlockPassWithHardCoins (string roadBlockId, int hCost, HardTransactionCB successCB, HardTransactionCB failCB) {
		LogEventRequest_BuyRoadBlockPassH request = new LogEventRequest_BuyRoadBlockPassH ();
		request.Set_DataVersion (GetDataVersion());
		request.Set_RoadBlockID (roadBlockId);
		request.Set_HCost (hCost);
		return SendHardRequest (request.JSONData, successCB, failCB);
	}

	public bool BuySaveMeWithHardCoins (int hCost, HardTransactionCB successCB, HardTransactionCB failCB) {
		LogEventRequest_BuySaveMeH request = new LogEventRequest_BuySaveMeH ();
		request.Set_DataVersion (GetDataVersion());
		request.Set_HCost (hCost);
		return SendHardRequest (request.JSONData, successCB, failCB);
	}

	public bool BuyExtraSlashWithHardCoins (int hCost, HardTransactionCB successCB, HardTransactionCB failCB) {
		LogEventRequest_BuyExtraSlashH request = new LogEventRequest_BuyExtraSlashH ();
		request.Set_DataVersion (GetDataVersion());
		request.Set_HCost (hCost);
		return SendHardRequest (request.JSONData, successCB, failCB);
	}

	/// <summary>
	/// sGain is the amount of soft coins granted for hCost hard coins under the named exchange
	/// package.
	/// </summary>
	public bool BuySoftCoinsWithHardCoins (int hCost, int sGain, string exchangePackageName, HardTransactionCB successCB, HardTransactionCB failCB) {
		LogEventRequest_BuySoftCoinsH request = new LogEventRequest_BuySoftCoinsH ();
		request.Set_DataVersion (GetDataVersion());
		request.Set_ExchangePackageName (exchangePackageName);
		request.Set_HCost (hCost);
		request.Set_SGain (sGain);

		return SendHardRequest (request.JSONData, successCB, failCB);
	}



	/// <summary>
	/// Sends at once as durable when ready and the SDK's durable queue is empty. Otherwise the
	/// request and its callback wait in the player's own queue until LateUpdate sends them. With no
	/// user data the event is logged and dropped.
	/// </summary>
	public void SendOrQueueDurableRequest(IDictionary<string, object> data, Action<LogEventResponse> responseAction = null) {
		var request = new ISRequests.BKLogEventRequest (data);
		if (_userData == null) {
			Debug.LogError ("Trying SendOrQueueDurableRequest with _userData = null");
			return;
		}

		if (IsGSCompletelyReady () && GS.DurableQueueCount == 0) {
			request.SetDurable (true);
			request.Send (responseAction);
		} else {
			if (responseAction != null) {
				request.storedResponseAction = responseAction;
			}
			_userData.durableRequestQueue.Add (request);
		}
	}

	public void ChangeLanguageCode (string languageCode) {
		var request = new LogEventRequest_SettingsChange ();

		request.Set_LanguageCode (languageCode);

		SendOrQueueDurableRequest (request.JSONData, null);
	}

	/// <summary>
	/// The goods and other-actions dictionaries are copied key by key into request data, and a null
	/// dictionary leaves that field out.
	/// </summary>
	public void ProcessGift(string giftPrefix, long giftParameter, long hGain, long sGain, Dictionary<string, int> vGoods, Dictionary<string, string> otherActions) {
		var request = new LogEventRequest_ProcessGift ();
		request.Set_GiftCodePrefix (giftPrefix);
		request.Set_GiftCodeParameter (giftParameter);
		request.Set_HGain (hGain);
		request.Set_SGain (sGain);
		if (vGoods != null) {
			GSRequestData goodsDictionary = new GSRequestData ();
			foreach (string key in vGoods.Keys) {
				goodsDictionary.AddNumber (key, vGoods [key]);
			}
			request.Set_Goods (goodsDictionary);
		}

		if (otherActions != null) {
			GSRequestData otherActionsDictionary = new GSRequestData ();
			foreach (string key in otherActions.Keys) {
				otherActionsDictionary.AddString (key, otherActions [key]);
			}
			request.Set_OtherActions (otherActionsDictionary);
		}

		SendOrQueueDurableRequest (request.JSONData, null);
	}

	public void BoughtBoosterWithSoftCoins(string bName, int numBoosters, int sCost) {
		var request = new LogEventRequest_BuyBoosterS();
		request.Set_DataVersion(GetDataVersion());
		request.Set_BName (bName);
		request.Set_BAmount (numBoosters);
		request.Set_SCost (sCost);
		SendOrQueueDurableRequest (request.JSONData, null);
	}

	public void BoughtBossHelpWithSoftCoins(string helpLevel, int sCost) {
		var request = new LogEventRequest_BuyBossHelpS ();
		request.Set_DataVersion(GetDataVersion());
		request.Set_HelpLevel (helpLevel);
		request.Set_SCost (sCost);
		SendOrQueueDurableRequest (request.JSONData, null);
	}

	/// <summary>
	/// The only event here that passes a response callback, which runs after the durable send, even
	/// if the send happens later from the queue.
	/// </summary>
	public void LevelComplete(string mode, long levelNumber, long stars, long score, long SGain, Action<LogEventResponse> responseAction = null) {
		var request = new LogEventRequest_LevelComplete();
		request.Set_DataVersion(GetDataVersion());
		request.Set_Mode(mode);
		request.Set_LevelNumber(levelNumber);
		request.Set_Stars(stars);
		request.Set_Score(score);
		request.Set_SGain(SGain);
		SendOrQueueDurableRequest (request.JSONData, responseAction);
	}

	public void BonusesUnlocked(string bonusName) {
		var request = new LogEventRequest_UnlockBonus ();
		request.Set_DataVersion(GetDataVersion());
		request.Set_BonusName (bonusName);
		SendOrQueueDurableRequest (request.JSONData, null);
	}

	public void BoosterUnlocked(string bName, long boostersToAward) {
		var request = new LogEventRequest_UnlockBooster ();
		request.Set_DataVersion(GetDataVersion());
		request.Set_BName (bName);
		request.Set_BAmount (boostersToAward);
		SendOrQueueDurableRequest (request.JSONData, null);
	}

	public void RoadBlockUnlocked(string roadBlockID, string unlockReason) {
		var request = new LogEventRequest_UnlockRoadBlock ();
		request.Set_DataVersion (GetDataVersion());
		request.Set_RoadBlockID (roadBlockID);
		request.Set_UnlockReason (unlockReason);
		SendOrQueueDurableRequest (request.JSONData, null);
	}

	public void BoosterUsed(string bName, long numBoosters) {
		var request = new LogEventRequest_UseBooster ();
		request.Set_DataVersion (GetDataVersion());
		request.Set_BName (bName);
		request.Set_BAmount (numBoosters);
		SendOrQueueDurableRequest (request.JSONData, null);
	}

	/// <summary>
	/// SaveMeUsed, ExtraSlashUsed and EnergyRefillUsed share one request type and differ only in
	/// the TName they set.
	/// </summary>
	public void SaveMeUsed () {
		var request = new LogEventRequest_UseTempVGood ();
		request.Set_DataVersion (GetDataVersion());
		request.Set_TName ("SaveMe");
		SendOrQueueDurableRequest (request.JSONData, null);
	}

	public void ExtraSlashUsed () {
		var request = new LogEventRequest_UseTempVGood ();
		request.Set_DataVersion (GetDataVersion());
		request.Set_TName ("ExtraSlash");
		SendOrQueueDurableRequest (request.JSONData, null);
	}

	public void EnergyRefillUsed () {
		var request = new LogEventRequest_UseTempVGood ();
		request.Set_DataVersion (GetDataVersion());
		request.Set_TName ("EnergyRefill");
		SendOrQueueDurableRequest (request.JSONData, null);
	}

}
