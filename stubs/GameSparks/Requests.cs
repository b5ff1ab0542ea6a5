// Stand-in for the GameSparks SDK requests (GameSparks.Api.Requests): the typed request base and
// the requests the game sends. A request builds its JSON data; Send answers through GS (offline:
// an error response). With one callback it gets every answer; with two, the second gets errors.
using System;
using System.Collections.Generic;
using GameSparks.Core;
using GameSparks.Api.Responses;

namespace GameSparks.Api.Requests
{
	public abstract class GSTypedRequest<TReq, TResp> where TReq : GSTypedRequest<TReq, TResp> where TResp : GSTypedResponse
	{
		protected GSRequestData request = new GSRequestData();
		bool durable;

		protected GSTypedRequest(string requestClass) { request.AddString("@class", requestClass); }

		public IDictionary<string, object> JSONData { get { return request.BaseData; } }
		public string JSONString { get { return request.JSON; } }

		/// <summary>
		/// Here durable only makes GS.Answer keep the request's JSON in the durable queue, which is
		/// never sent; the GameSparks SDK sends durable requests once a connection is available.
		/// </summary>
		public TReq SetDurable(bool durable) { this.durable = durable; return (TReq)this; }
		public TReq SetScriptData(GSRequestData scriptData) { request.AddObject("scriptData", scriptData); return (TReq)this; }

		/// <summary>
		/// Answers at once from GS.Answer, with no network: a ClientError response holding a
		/// timeout error, where the GameSparks SDK sends the request to the server.
		/// </summary>
		TResp Answer() { return (TResp)Activator.CreateInstance(typeof(TResp), GS.Answer(request, durable)); }

		public void Send(Action<TResp> callback)
		{
			var response = Answer();
			// Runs the callback before Send returns; in the GameSparks SDK it runs later, once the
			// server's response arrives.
			if (callback != null) callback(response);
		}

		public void Send(Action<TResp> successCallback, Action<TResp> errorCallback)
		{
			var response = Answer();
			// Since every answer here carries an "error" object, HasErrors is true and only
			// errorCallback is ever called.
			var callback = response.HasErrors ? errorCallback : successCallback;
			if (callback != null) callback(response);
		}
	}

	public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse>
	{
		public LogEventRequest() : base(".LogEventRequest") { }
		public LogEventRequest SetEventKey(string eventKey) { request.AddString("eventKey", eventKey); return this; }
		public LogEventRequest SetEventAttribute(string key, string value) { request.AddString(key, value); return this; }
		public LogEventRequest SetEventAttribute(string key, long value) { request.AddNumber(key, value); return this; }
		public LogEventRequest SetEventAttribute(string key, GSData value) { request.AddObject(key, value); return this; }
	}

	public class AuthenticationRequest : GSTypedRequest<AuthenticationRequest, AuthenticationResponse>
	{
		public AuthenticationRequest() : base(".AuthenticationRequest") { }
		public AuthenticationRequest SetUserName(string userName) { request.AddString("userName", userName); return this; }
		public AuthenticationRequest SetPassword(string password) { request.AddString("password", password); return this; }
	}

	public class RegistrationRequest : GSTypedRequest<RegistrationRequest, RegistrationResponse>
	{
		public RegistrationRequest() : base(".RegistrationRequest") { }
		public RegistrationRequest SetUserName(string userName) { request.AddString("userName", userName); return this; }
		public RegistrationRequest SetPassword(string password) { request.AddString("password", password); return this; }
		public RegistrationRequest SetDisplayName(string displayName) { request.AddString("displayName", displayName); return this; }
	}

	public class FacebookConnectRequest : GSTypedRequest<FacebookConnectRequest, AuthenticationResponse>
	{
		public FacebookConnectRequest() : base(".FacebookConnectRequest") { }
		public FacebookConnectRequest SetAccessToken(string accessToken) { request.AddString("accessToken", accessToken); return this; }
		public FacebookConnectRequest SetSyncDisplayName(bool value) { request.AddBoolean("syncDisplayName", value); return this; }
		public FacebookConnectRequest SetDoNotLinkToCurrentPlayer(bool value) { request.AddBoolean("doNotLinkToCurrentPlayer", value); return this; }
		public FacebookConnectRequest SetSwitchIfPossible(bool value) { request.AddBoolean("switchIfPossible", value); return this; }
	}

	public class GooglePlayBuyGoodsRequest : GSTypedRequest<GooglePlayBuyGoodsRequest, BuyVirtualGoodResponse>
	{
		public GooglePlayBuyGoodsRequest() : base(".GooglePlayBuyGoodsRequest") { }
		public GooglePlayBuyGoodsRequest SetSignedData(string signedData) { request.AddString("signedData", signedData); return this; }
		public GooglePlayBuyGoodsRequest SetSignature(string signature) { request.AddString("signature", signature); return this; }
	}

	public class IOSBuyGoodsRequest : GSTypedRequest<IOSBuyGoodsRequest, BuyVirtualGoodResponse>
	{
		public IOSBuyGoodsRequest() : base(".IOSBuyGoodsRequest") { }
		public IOSBuyGoodsRequest SetReceipt(string receipt) { request.AddString("receipt", receipt); return this; }
		public IOSBuyGoodsRequest SetSandbox(bool sandbox) { request.AddBoolean("sandbox", sandbox); return this; }
	}

	public class PushRegistrationRequest : GSTypedRequest<PushRegistrationRequest, PushRegistrationResponse>
	{
		public PushRegistrationRequest() : base(".PushRegistrationRequest") { }
		public PushRegistrationRequest SetPushId(string pushId) { request.AddString("pushId", pushId); return this; }
	}

	public class LeaderboardDataRequest : GSTypedRequest<LeaderboardDataRequest, LeaderboardDataResponse>
	{
		public LeaderboardDataRequest() : base(".LeaderboardDataRequest") { }
		public LeaderboardDataRequest SetLeaderboardShortCode(string shortCode) { request.AddString("leaderboardShortCode", shortCode); return this; }
		public LeaderboardDataRequest SetSocial(bool social) { request.AddBoolean("social", social); return this; }
	}
}
