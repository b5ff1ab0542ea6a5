/*
 * Shows one incoming message as a scroller row: an energy or pass gift or request, with a title,
 * the sender's trimmed name, an avatar and an action button. Init fills the texts from localized
 * terms chosen by message type, then sets the first status silently. While the row is visible, a
 * coroutine re-reads the message's processing flags every 0.25 s and switches between Ready
 * (button shown), Progressing (spinning indicator) and ProgressCompleted (check icon). Status
 * changes after Init are reported to the owning MessagesContent. The button is made inactive while
 * the list scrolls.
 */
using UnityEngine;
using System.Collections;
using I2.Loc;
using Ixtefen;

public class MessagesContentItem : ScrollerItem {

	/// <summary>
	/// None lasts only until Init's first UpdateStatus, which maps every combination of the two
	/// flags to one of the other three states.
	/// </summary>
	public enum MessageItemStatus {
		None,
		Ready,
		Progressing,
		ProgressCompleted
	}
	
	[Header("Linked Objects")]
	public TMPro.TextMeshPro labelTitle;
	public TextMesh labelDesc;
	public PlayerAvatar playerAvatar;
	public StandardButton button;
	public GameObject progressIndicator;
	public GameObject progressCompleteIcon;

	ISMessages.Message _message = null;
	MessagesContent _messagesContent = null;
	bool _isActive = true;
	MessageItemStatus _status = MessageItemStatus.None;
	Coroutine _checkStatusCoroutine = null;

	Transform progressIndicatorTrans;

	public ISMessages.Message message {
		get {
			return _message;
		}
	}

	public MessageItemStatus status {
		get {
			return _status;
		}
	}

	public bool isActive {
		get {
			return _isActive;
		}
		// The button is touched only when the value really changes.
		set {
			if (_isActive != value) {
				_isActive = value;
				button.isActive = value; 
			}
		}
	}
	
	void Awake () {
		// Cached once so Update can rotate the indicator every frame without another lookup.
		progressIndicatorTrans = progressIndicator.transform;
	}
	
	public void Init (ISMessages.Message message, MessagesContent content, Scroller scroller) {
		_message = message;
		_messagesContent = content;
		Init(new Vector2(0,0.87f), scroller);
		
		string titleString = null;
		string buttonString = null;
		string descString = null;
		
		string displayName = StringUtils.TrimPlayerName(_message.displayName, 22);
		
		// A message type outside these four leaves all three strings null, and the labels and
		// button receive null text.
		if (_message.type == ISMessages.MessageType.LifeSent) {
			titleString = string.Format(LocalizationManager.GetTermTranslation("MESSAGES/PLUS_X_ENERGY"), "1");
			descString = displayName;
			buttonString = LocalizationManager.GetTermTranslation("BUTTON/COLLECT");
		}
		else if (_message.type == ISMessages.MessageType.LifeRequest) {
			titleString = LocalizationManager.GetTermTranslation("MESSAGES/ENERGY_REQUEST");
			descString = displayName;
			buttonString = LocalizationManager.GetTermTranslation("BUTTON/SEND");
		}
		else if (_message.type == ISMessages.MessageType.RoadBlockSent) {
			titleString = string.Format(LocalizationManager.GetTermTranslation("MESSAGES/PLUS_X_PASS"), "1");
			descString = displayName;
			buttonString = LocalizationManager.GetTermTranslation("BUTTON/COLLECT");
		}
		else if (_message.type == ISMessages.MessageType.RoadBlockRequest) {
			titleString = LocalizationManager.GetTermTranslation("MESSAGES/PASS_REQUEST");
			descString = displayName;
			buttonString = LocalizationManager.GetTermTranslation("BUTTON/SEND");
		}

		labelTitle.text = titleString;
		labelDesc.text = descString;
		button.text = buttonString;

		playerAvatar.Init(message.fromFacebookId, 57, 57);

		// Silent, so the starting status is not reported to MessagesContent as a change.
		UpdateStatus(true);
	}

	protected override void Update () {
		base.Update();
		if (_status == MessageItemStatus.Progressing) {
			// Turns the indicator half a revolution per second, and only while the message is
			// being processed.
			progressIndicatorTrans.Rotate(0, 0, -180 * Time.deltaTime);
		}
	}

	void StartCheckStatus () {
		_checkStatusCoroutine = StartCoroutine (_CheckStatus());
	}

	void StopCheckStatus () {
		if (_checkStatusCoroutine != null) {
			StopCoroutine (_checkStatusCoroutine);
			_checkStatusCoroutine = null;
		}
	}

	IEnumerator _CheckStatus () {
		// Loops until StopCheckStatus stops it, which happens when the row becomes invisible.
		while (true) {
			UpdateStatus();
			yield return StartCoroutine (Utils.WaitForSecondsIgnoreTimeScale (0.25f));
		}
	}
	
	public void UpdateStatus (bool silence = false) {
		MessageItemStatus oldStatus = _status;

		bool messageStartedProcessing = _message.messageStartedProcessing;
		bool messageCompletedProcessing = _message.messageCompletedProcessing;

		// Each branch first checks the current status, so the UI objects are toggled only on a
		// real transition. Completion wins over starting: started=true, completed=true gives
		// ProgressCompleted.
		if (_status != MessageItemStatus.ProgressCompleted && messageCompletedProcessing) {

			progressIndicator.SetActive(false);
			progressCompleteIcon.SetActive(true);
			button.gameObject.SetActive(false);

			_status = MessageItemStatus.ProgressCompleted;

		} else if (_status != MessageItemStatus.Progressing && messageStartedProcessing && !messageCompletedProcessing) {

			progressIndicator.SetActive(true);
			progressCompleteIcon.SetActive(false);
			button.gameObject.SetActive(false);

			_status = MessageItemStatus.Progressing;
			
		} else if (_status != MessageItemStatus.Ready && !messageStartedProcessing && !messageCompletedProcessing) {

			progressIndicator.SetActive(false);
			progressCompleteIcon.SetActive(false);
			button.gameObject.SetActive(true);

			_status = MessageItemStatus.Ready;
		}

		// Compares against the status captured on entry, so a call that changes nothing sends no
		// notification.
		if (!silence && _status != oldStatus) {
			_messagesContent.OnMessageStatusChanged(_message);
		}
	}

	void On_ButtonUp (Button button) {
		_messagesContent.OnMessageAccepted(_message);
		// Rechecks at once instead of waiting up to 0.25 s for the next poll.
		UpdateStatus();
	}
	
	protected override void OnVisible () {
		base.OnVisible();
		// The button is shown again only in Ready, because the other states hide it on purpose.
		if (_status == MessageItemStatus.Ready) {
			button.gameObject.SetActive(true);
		}
		StartCheckStatus();
	}
	
	protected override void OnInvisible () {
		base.OnInvisible();
		if (_status == MessageItemStatus.Ready) {
			button.gameObject.SetActive(false);
		}
		StopCheckStatus();
	}

	/// <summary>
	/// Made inactive during a scroll and active again in OnScrollStop.
	/// </summary>
	protected override void OnScrollStart(Scroller scroller) {
		base.OnScrollStart(scroller);
		button.isActive = false;
	}

	protected override void OnScrollStop(Scroller scroller) {
		base.OnScrollStop(scroller);
		button.isActive = true;
	}
}
