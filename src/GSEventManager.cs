/// <summary>
/// Static hub for the server, store and social events: GSManager, SessionDataManager, SocialManager
/// and FBMessenger raise them through the raisers below, the screens subscribe to the events.
/// </summary>
public static class GSEventManager {

	/// <summary>
	/// The shape of events that carry no data; their subscribers take no arguments.
	/// </summary>
	public delegate void SimpleAction();
	/// <summary>
	/// The shape of events that carry one bool, which each raiser below passes on unchanged.
	/// </summary>
	public delegate void StatusAction(bool status);
	/// <summary>
	/// The purchase events pass on the purchase their raiser was given.
	/// </summary>
	public delegate void PurchaseAction(DLPurchase purchase);
	/// <summary>
	/// Leaderboard events pass the mode and level, so a subscriber can tell which board changed or
	/// failed.
	/// </summary>
	public delegate void LeaderboardAction(string mode, int level);
	/// <summary>
	/// FBMessenger raises this with the message whose request it just deleted.
	/// </summary>
	public delegate void MessageAction(ISMessages.Message message);

	/// <summary>Raised while a server request holds the screen, and when it lets go.</summary>
	public static event SimpleAction OnScreenLock;
	public static event SimpleAction OnScreenUnlock;
	/// <summary>
	/// These three purchase events share PurchaseAction, and each has its own raiser below.
	/// </summary>
	public static event PurchaseAction OnIAPReceiptReceived;
	public static event PurchaseAction OnIAPValidationSuccess;
	public static event PurchaseAction OnIAPValidationFail;
	public static event StatusAction OnGSAuthChange;
	public static event StatusAction OnHandShakeCompleted;
	public static event StatusAction OnFacebookAuthChange;
	public static event StatusAction OnFacebookLoginPossibleChanged;
	public static event SimpleAction OnStoreBadgesChanged;
	public static event SimpleAction OnNewsItemsChanged;
	public static event SimpleAction OnAdsChanged;
	public static event SimpleAction OnFriendsListUpdated;
	public static event SimpleAction OnMessagesUpdated;
	public static event SimpleAction OnMessageStatusUpdated;
	/// <summary>
	/// FBMessenger.SendMessage raises exactly one of these three from its callback: Cancel if the
	/// result was cancelled, else Fail if it has an error, else Success.
	/// </summary>
	public static event SimpleAction OnMessageSendSuccess;
	public static event SimpleAction OnMessageSendFail;
	public static event SimpleAction OnMessageSendCancel;
	public static event LeaderboardAction OnLeaderboardUpdated;
	public static event LeaderboardAction OnLeaderboardUpdateFailed;
	/// <summary>A received gift (energy or roadblock pass) is done and can be applied.</summary>
	public static event MessageAction OnFinishProcessingMessage;

	/// <summary>
	/// Each raiser checks for null first. An event with no subscribers is null, and invoking it
	/// would throw NullReferenceException, so raising with nobody listening does nothing.
	/// </summary>
	public static void ScreenLock ()
	{
		if (OnScreenLock != null) {
			OnScreenLock();
		}
	}

	public static void ScreenUnlock ()
	{
		if (OnScreenUnlock != null) {
			OnScreenUnlock();
		}
	}

	public static void IAPReceiptReceived (DLPurchase purchase)
	{
		if (OnIAPReceiptReceived != null) {
			OnIAPReceiptReceived(purchase);
		}
	}

	public static void IAPValidationSuccess (DLPurchase purchase)
	{
		if (OnIAPValidationSuccess != null) {
			OnIAPValidationSuccess(purchase);
		}
	}

	public static void IAPValidationFail (DLPurchase purchase)
	{
		if (OnIAPValidationFail != null) {
			OnIAPValidationFail(purchase);
		}
	}

	public static void GSAuthChange (bool status)
	{
		if (OnGSAuthChange != null) {
			OnGSAuthChange(status);
		}
	}

	public static void HandShakeCompleted (bool status)
	{
		if (OnHandShakeCompleted != null) {
			OnHandShakeCompleted(status);
		}
	}

	public static void FacebookAuthChange (bool status)
	{
		if (OnFacebookAuthChange != null) {
			OnFacebookAuthChange(status);
		}
	}

	public static void FacebookLoginPossibleChanged (bool status)
	{
		if (OnFacebookLoginPossibleChanged != null) {
			OnFacebookLoginPossibleChanged(status);
		}
	}

	public static void StoreBadgesChanged ()
	{
		if (OnStoreBadgesChanged != null) {
			OnStoreBadgesChanged();
		}
	}

	public static void NewsItemsChanged ()
	{
		if (OnNewsItemsChanged != null) {
			OnNewsItemsChanged();
		}
	}

	public static void AdsChanged ()
	{
		if (OnAdsChanged != null) {
			OnAdsChanged();
		}
	}

	public static void FriendsListUpdated ()
	{
		if (OnFriendsListUpdated != null) {
			OnFriendsListUpdated();
		}
	}

	public static void MessagesUpdated ()
	{
		if (OnMessagesUpdated != null) {
			OnMessagesUpdated();
		}
	}

	/// <summary>
	/// FBMessenger raises this after a ProcessMessages pass, after a request is deleted, and after
	/// a message stops processing, so screens can redraw message states.
	/// </summary>
	public static void MessageStatusUpdated ()
	{
		if (OnMessageStatusUpdated != null) {
			OnMessageStatusUpdated();
		}
	}

	public static void MessageSendSuccess ()
	{
		if (OnMessageSendSuccess != null) {
			OnMessageSendSuccess();
		}
	}

	public static void MessageSendFail ()
	{
		if (OnMessageSendFail != null) {
			OnMessageSendFail();
		}
	}

	public static void MessageSendCancel ()
	{
		if (OnMessageSendCancel != null) {
			OnMessageSendCancel();
		}
	}

	public static void LeaderboardUpdated (string mode, int level)
	{
		if (OnLeaderboardUpdated != null) {
			OnLeaderboardUpdated(mode, level);
		}
	}

	public static void LeaderboardUpdateFailed (string mode, int level)
	{
		if (OnLeaderboardUpdateFailed != null) {
			OnLeaderboardUpdateFailed(mode, level);
		}
	}

	/// <summary>
	/// In FBMessenger this comes only after the Facebook delete succeeded and
	/// messageCompletedProcessing was set, and just before MessageStatusUpdated.
	/// </summary>
	public static void FinishProcessingMessage (ISMessages.Message message)
	{
		if (OnFinishProcessingMessage != null) {
			OnFinishProcessingMessage(message);
		}
	}
}
