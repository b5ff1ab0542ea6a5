using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using I2.Loc;

/// <summary>
/// Sends the game's messages to friends as Facebook requests and processes the ones received: a
/// received gift is applied once its request is deleted, a received ask is answered with the gift.
/// </summary>
public class FBMessenger {

	private static FBMessenger _instance;
	public static FBMessenger Instance {
		get {
			if (_instance == null) {
				_instance = new FBMessenger();
			}
			return _instance;
		}
	}

	public static void AppEventActivateApp() {
		FB.ActivateApp();
	}

	/// <summary>Invites friends who don't play yet; logs in to Facebook first if needed.</summary>
	public static void AppInviteButtonPressed() {
		if (!FB.IsLoggedIn) {
			GSManager.Instance.UserPressedFacebookLogInButton();
			return;
		}
		FB.AppRequest(Application.productName, null, new List<object> { "app_non_users" }, null, null, string.Empty, string.Empty, null);
	}

	/// <summary>Sends the message to the friends; the result comes as OnMessageSendSuccess/Fail/Cancel.</summary>
	public void SendMessage(ISMessages.Message message, List<string> recipients) {
		Send(message, recipients, (IAppRequestResult result) => {
			if (result.Cancelled) {
				GSEventManager.MessageSendCancel();
			} else if (!string.IsNullOrEmpty(result.Error)) {
				GSEventManager.MessageSendFail();
			} else {
				GSEventManager.MessageSendSuccess();
			}
		});
	}

	public void ProcessMessages(List<ISMessages.Message> messages) {
		foreach (ISMessages.Message message in messages) {
			message.messageStartedProcessing = true;
			if (message.type == ISMessages.MessageType.LifeRequest || message.type == ISMessages.MessageType.RoadBlockRequest) {
				// An ask is done when the gift went back to the friend.
				ISMessages.MessageType giftType = message.type == ISMessages.MessageType.LifeRequest ? ISMessages.MessageType.LifeSent : ISMessages.MessageType.RoadBlockSent;
				ISMessages.Message gift = new ISMessages.Message(giftType, message.roadBlockId);
				ISMessages.Message ask = message;
				Send(gift, new List<string> { message.fromFacebookId }, (IAppRequestResult result) => {
					if (result.Cancelled || !string.IsNullOrEmpty(result.Error)) {
						StopProcessing(ask);
					} else {
						DeleteRequest(ask);
					}
				});
			} else {
				DeleteRequest(message);
			}
		}
		GSEventManager.MessageStatusUpdated();
	}

	private void Send(ISMessages.Message message, List<string> recipients, FacebookDelegate<IAppRequestResult> callback) {
		string text;
		if (message.type == ISMessages.MessageType.LifeSent) {
			text = LocalizationManager.GetTermTranslation("MESSAGES/GIFT_ENERGY");
		} else if (message.type == ISMessages.MessageType.LifeRequest) {
			text = LocalizationManager.GetTermTranslation("MESSAGES/REQUEST_HELP");
		} else if (message.type == ISMessages.MessageType.RoadBlockRequest) {
			text = LocalizationManager.GetTermTranslation("MESSAGES/REQUEST_PASS");
		} else {
			text = string.Format(LocalizationManager.GetTermTranslation("MESSAGES/PLUS_X_PASS"), "1");
		}
		FB.AppRequest(text, recipients, null, null, null, message.data, string.Empty, callback);
	}

	/// <summary>The request is removed from Facebook, then the message counts as done.</summary>
	private void DeleteRequest(ISMessages.Message message) {
		FB.API(message.requestId, HttpMethod.DELETE, (IGraphResult result) => {
			if (!string.IsNullOrEmpty(result.Error)) {
				StopProcessing(message);
				return;
			}
			message.messageCompletedProcessing = true;
			GSEventManager.FinishProcessingMessage(message);
			GSEventManager.MessageStatusUpdated();
		});
	}

	/// <summary>A failed message can be accepted again.</summary>
	private void StopProcessing(ISMessages.Message message) {
		message.messageStartedProcessing = false;
		GSEventManager.MessageStatusUpdated();
	}
}
