// Stand-in for the Facebook SDK (Facebook.Unity): FB, AccessToken and the result interfaces.
// Initialises; never logged in: a log-in answers cancelled, requests answer cancelled or an error.
// FacebookDelegate, HideUnityDelegate, IAppRequestResult and HttpMethod are the SDK parts kept in
// ../src/Facebook/Unity (compiled here by Stubs.csproj).
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
	public interface IGraphResult : IResult { }
	public interface IAppInviteResult : IResult { }

	public class AccessToken
	{
		/// <summary>
		/// Never set here, so always null; the Facebook SDK sets it after a log-in.
		/// </summary>
		public static AccessToken CurrentAccessToken { get; private set; }
		public string UserId { get; private set; }
		public string TokenString { get; private set; }
	}

	/// <summary>An answer with no data: cancelled, or an error text.</summary>
	class OfflineResult : ILoginResult, IGraphResult, IAppInviteResult, IAppRequestResult
	{
		public OfflineResult(string error) { Error = error; Cancelled = error == null; }
		public string Error { get; private set; }
		public bool Cancelled { get; private set; }
		public IDictionary<string, object> ResultDictionary
		{
			get { return new Dictionary<string, object> { { Cancelled ? "cancelled" : "error", Cancelled ? (object)true : Error } }; }
		}
		public AccessToken AccessToken { get { return null; } }
		public string RequestID { get { return null; } }
		public IEnumerable<string> To { get { return new string[0]; } }
	}

	public static class FB
	{
		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return false; } }

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			if (onInitComplete != null) onInitComplete();
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			// Shows no log-in dialog: the callback runs at once with a cancelled result, where the
			// Facebook SDK asks the user and answers later.
			if (callback != null) callback(new OfflineResult(null));
		}

		public static void LogOut() { }
		public static void ActivateApp() { }

		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
			IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
			FacebookDelegate<IAppRequestResult> callback = null)
		{
			if (callback != null) callback(new OfflineResult(null));
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			// Makes no Graph API call; the callback at once gets the error "Not logged in".
			if (callback != null) callback(new OfflineResult("Not logged in"));
		}

		public static class Mobile
		{
			public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
			{
				if (callback != null) callback(new OfflineResult(null));
			}
		}
	}
}
