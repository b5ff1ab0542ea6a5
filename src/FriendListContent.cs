/*
 * Shows a scrollable, checkable list of the player's friends for one of three social actions, then
 * sends one message to every checked friend. Init picks the labels and icon from the action type,
 * builds one row per friend profile held by SocialManager, and logs an "Open" event. Rows report
 * checkbox presses back through OnFriendListItemStatusChanged, which keeps selectedFriendCount in
 * step so UpdateButtons can switch the Select button between select-all and select-none. After
 * Send, input stays locked until GSEventManager reports success, which closes the popup, or
 * failure or cancel, which unlock input again. A friends-list update rebuilds every row unchecked.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class FriendListContent : PopupContent
{
	/// <summary>
	/// Chooses the texts, the icon, the message type in Send and the middle part of every analytics
	/// event name.
	/// </summary>
	public enum ActionType
	{
		SendEnergy,
		RequestEnergy,
		RequestPass,
	}
	
	[Header("Linked Objects")]
	public TextMeshPro labelTitle;
	public TextMeshPro labelDesc;
	public SpriteRenderer iconRenderer;
	public Scroller scroller;
	public Transform scrollContent;
	public StandardButton btnSend;
	public StandardButton btnSelect;
	
	[Header("Prefabs")]
	public FriendListContentItem friendItemPrefab;
	
	[Header("Sprites")]
	public Sprite energyIconSprite;
	public Sprite passIconSprite;
	
	/// <summary>
	/// itemSpace is the vertical gap between rows, and contentOffset is the padding above the first
	/// row and below the last, in the scroller's units.
	/// </summary>
	private const float itemSpace = .1f;
	private const float contentOffset = .25f;
	
	private ActionType actionType;
	private string roadblockId;
	
	/// <summary>
	/// One row per friend profile, in profile order. It is null until InitFriends finds at least
	/// one friend, and ClearItems sets it back to null.
	/// </summary>
	private FriendListContentItem[] friendItems;
	/// <summary>
	/// Kept in step with the checkboxes, because Send and UpdateButtons read this count instead of
	/// rescanning the rows.
	/// </summary>
	private int selectedFriendCount;
	private int friendCount;
	
	private string refererInfo;
	
	void Awake()
	{
		scroller.SetScrollCamera(Camera.main);
	}
	
	/// <summary>
	/// roadblockId is used only by Send, as the message's extra parameter. refererInfo is appended
	/// to every analytics event.
	/// </summary>
	public void Init(ActionType anActionType, string aRoadblockId = null, string aRefererInfo = null)
	{
		actionType = anActionType;
		roadblockId = aRoadblockId;
		refererInfo = aRefererInfo;
		
		string screenTitle = null;
		string messageTitle = null;
		string sendMessageButtonText = null;
		Sprite iconSprite = null;
		
		// An action type outside these three cases leaves every text and the icon null.
		if (actionType == ActionType.SendEnergy)
		{
			screenTitle = I2.Loc.LocalizationManager.GetTermTranslation("ENERGY/TITLE");
			messageTitle = I2.Loc.LocalizationManager.GetTermTranslation("MESSAGES/GIFT_ENERGY");
			sendMessageButtonText = I2.Loc.LocalizationManager.GetTermTranslation("MESSAGES/SEND_ENERGY_FREE");
			iconSprite = energyIconSprite;
		}
		else if (actionType == ActionType.RequestEnergy)
		{
			screenTitle = I2.Loc.LocalizationManager.GetTermTranslation("ENERGY/TITLE");
			messageTitle = I2.Loc.LocalizationManager.GetTermTranslation("MESSAGES/REQUEST_HELP");
			sendMessageButtonText = I2.Loc.LocalizationManager.GetTermTranslation("MESSAGES/ASK_ENERGY_FREE");
			iconSprite = energyIconSprite;
		}
		else if (actionType == ActionType.RequestPass)
		{
			screenTitle = I2.Loc.LocalizationManager.GetTermTranslation("ROADBLOCK/NAME");
			messageTitle = I2.Loc.LocalizationManager.GetTermTranslation("MESSAGES/REQUEST_PASS");
			sendMessageButtonText = I2.Loc.LocalizationManager.GetTermTranslation("MESSAGES/ASK_PASS_FREE");
			iconSprite = passIconSprite;
		}
		
		popup.SetTitleText(screenTitle);
		labelTitle.text = messageTitle;
		labelDesc.text = sendMessageButtonText;
		iconRenderer.sprite = iconSprite;
		btnSend.text = I2.Loc.LocalizationManager.GetTermTranslation("BUTTON/SEND");
		
		// InitFriends must run before UpdateButtons, since UpdateButtons compares the selected
		// count with the friend count that InitFriends sets.
		InitFriends();
		UpdateButtons();
		
		LogEvent("Open");
	}
	
	/// <summary>
	/// Rows are stacked downward from -contentOffset. Each row's centre sits half its height below
	/// the running itemY, and itemY then drops by the row height plus itemSpace. Example with two
	/// rows 0.87 high: the centres land at -0.685 and -1.655.
	/// </summary>
	private void InitFriends(bool allItemsSelected = false)
	{
		ClearItems();
		
		List<SocialManager.FriendProfile> friendProfiles = SocialManager.Instance.friendProfiles;
		
		float scrollHeight = 0;
		// A null profile list is treated as an empty one.
		friendCount = friendProfiles != null ? friendProfiles.Count : 0;
		
		if (friendCount > 0)
		{
			friendItems = new FriendListContentItem[friendCount];
			
			float itemY = -contentOffset;
			
			for (int i = 0; i < friendCount; i++)
			{
				Transform itemT = Instantiate(friendItemPrefab).transform;
				itemT.parent = scrollContent;
				
				FriendListContentItem item = itemT.GetComponent<FriendListContentItem>();
				item.Init(friendProfiles[i].facebookId, friendProfiles[i].displayName, allItemsSelected, this, scroller);
				
				float itemHeight = item.size.y;
				
				item.position = new Vector3(0, itemY - itemHeight * 0.5f, 0);
				
				itemY -= itemHeight + itemSpace;
				scrollHeight += itemHeight;
				
				friendItems[i] = item;
			}
		}
		
		// The total is the row heights, plus one gap between each pair of rows, plus padding at
		// both ends. Two rows of 0.87 give 1.74 + 0.1 + 0.5 = 2.34. With no friends it gives -0.1
		// + 0.5 = 0.4.
		scroller.contentSize = scrollHeight + itemSpace * (friendCount - 1) + contentOffset * 2;
		
		// Matches the state every row's checkbox was given in Init.
		if (friendCount > 0 && allItemsSelected)
		{
			selectedFriendCount = friendCount;
		}
		else 
		{
			selectedFriendCount = 0;
		}
	}
	
	/// <summary>
	/// Destroys the row objects and forgets the array. Does nothing while no rows exist.
	/// </summary>
	private void ClearItems()
	{
		if (friendItems == null)
		{
			return;
		}
		
		foreach (FriendListContentItem item in friendItems)
		{
			Destroy(item.gameObject);
		}
		
		friendItems = null;
	}
	
	/// <summary>
	/// Called by a row after its checkbox was pressed, so item.isChecked already holds the new
	/// state.
	/// </summary>
	public void OnFriendListItemStatusChanged(FriendListContentItem item)
	{
		// Whether everything was selected is read before the count changes, so the Select button
		// label is refreshed when leaving or entering the all-selected state.
		bool allItemSelected = (friendCount > 0 && selectedFriendCount == friendItems.Length);
		selectedFriendCount += item.isChecked ? 1 : -1;
		// Only changes into or out of the all-selected state need a label refresh. With 3 friends,
		// going 3→2 or 2→3 refreshes it, while 1→2 does not.
		if (allItemSelected || selectedFriendCount == friendItems.Length)
		{
			UpdateButtons();
		}
	}
	
	/// <summary>
	/// Does nothing while no row is checked. Otherwise it collects the ids of the checked rows in
	/// list order.
	/// </summary>
	private void Send()
	{
		if (selectedFriendCount <= 0 || friendItems == null)
		{
			return;
		}
		
		ISMessages.MessageType messageType = ISMessages.MessageType.Unknown;
		
		if (actionType == ActionType.SendEnergy)
		{
			messageType = ISMessages.MessageType.LifeSent;
		}
		else if (actionType == ActionType.RequestEnergy)
		{
			messageType = ISMessages.MessageType.LifeRequest;
		}
		else if (actionType == ActionType.RequestPass)
		{
			messageType = ISMessages.MessageType.RoadBlockRequest;
		}
		
		List<string> recipients = new List<string>(selectedFriendCount);
		
		foreach (FriendListContentItem item in friendItems)
		{
			if (item.isChecked)
			{
				recipients.Add(item.facebookId);
			}
		}
		
		string extraParameter = null;
		
		// roadblockId is non-null only when Init received one. It is prefixed with the current
		// level mode before it is sent.
		if (roadblockId != null)
		{
			extraParameter = Roadblock.GetRoadblockIdWithPrefix(DataManager.Instance.currentLevelMode, roadblockId);
		}
		
		FBMessenger.Instance.SendMessage(new ISMessages.Message(messageType, extraParameter), recipients);
		
		// lock buttons until plugin complete
		SetInputEnabled(false);
		
		LogEvent("Send");
	}
	
	/// <summary>
	/// The count is set directly to all or none instead of being adjusted row by row.
	/// </summary>
	private void SelectAll(bool isChecked)
	{
		if (friendItems == null || friendItems.Length == 0)
		{
			return;
		}
		
		foreach (FriendListContentItem item in friendItems)
		{
			item.isChecked = isChecked;
		}
		
		selectedFriendCount = isChecked ? friendItems.Length : 0;
		UpdateButtons();
	}
	
	/// <summary>
	/// "SelectAll" and "SelectNone" are the names UpdateButtons swaps onto btnSelect.
	/// </summary>
	private void On_ButtonUp(Button button)
	{
		string buttonName = button.buttonName;
		
		if (buttonName == "Send")
		{
			Send();
		}
		else if (buttonName == "SelectAll")
		{
			SelectAll(true);
		}
		else if (buttonName == "SelectNone")
		{
			SelectAll(false);
		}
	}
	
	public override void OnButtonStatusChanged(bool enabled)
	{
		SetInputEnabled(enabled);
	}
	
	/// <summary>
	/// A row's isActive setter only touches its checkbox when the value actually changes.
	/// </summary>
	private void SetInputEnabled(bool enabled)
	{
		btnSend.isActive = btnSelect.isActive = enabled;
		scroller.inputEnabled = enabled;
		
		if (friendItems != null)
		{
			foreach (FriendListContentItem item in friendItems)
			{
				item.isActive = enabled;
			}
		}
	}
	
	/// <summary>
	/// Uses an equality test. With zero friends, 0 == 0 shows the select-none label, and pressing
	/// it reaches SelectAll(false), which returns early.
	/// </summary>
	private void UpdateButtons()
	{
		if (selectedFriendCount == friendCount)
		{
			btnSelect.text = I2.Loc.LocalizationManager.GetTermTranslation("MESSAGES/SELECT_NONE");
			btnSelect.buttonName = "SelectNone";
		}
		else
		{
			btnSelect.text = I2.Loc.LocalizationManager.GetTermTranslation("MESSAGES/SELECT_ALL");
			btnSelect.buttonName = "SelectAll";
		}
	}
	
	public override void OnCloseButtonPressed()
	{
		base.OnCloseButtonPressed();
		
		LogEvent("Close");
	}
	
	/// <summary>
	/// Example: "Social:RequestPass:Send", with ":" and refererInfo appended when one was given.
	/// </summary>
	private void LogEvent(string eventName)
	{
		string action = "Social:" + actionType.ToString() + ":" + eventName;
		
		if (refererInfo != null)
		{
			action += ":" + refererInfo;
		}
		
		AnalyticsManager.LogEvent(action);
	}
	
	/// <summary>
	/// Rebuilding resets every row to unchecked and the selected count to 0. The Select button
	/// label is not refreshed here.
	/// </summary>
	private void OnFriendsListUpdated()
	{
		InitFriends();
	}
	
	private void OnMessageSendSuccess()
	{
		popup.Close();
	}
	
	private void OnMessageSendFail()
	{
		SetInputEnabled(true);
	}
	
	private void OnMessageSendCancel()
	{
		SetInputEnabled(true);
	}
	
	/// <summary>
	/// Handlers are added in OnEnable and removed in both OnDisable and OnDestroy. Removing a
	/// handler that is not subscribed leaves a C# delegate unchanged.
	/// </summary>
	private void OnEnable()
	{
		GSEventManager.OnFriendsListUpdated += OnFriendsListUpdated;
		GSEventManager.OnMessageSendSuccess += OnMessageSendSuccess;
		GSEventManager.OnMessageSendFail += OnMessageSendFail;
		GSEventManager.OnMessageSendCancel += OnMessageSendCancel;
	}
	
	private void OnDisable()
	{
		UnsubscribeEvent();
	}
	
	private void OnDestroy()
	{
		UnsubscribeEvent();
	}
	
	private void UnsubscribeEvent()
	{
		GSEventManager.OnFriendsListUpdated -= OnFriendsListUpdated;
		GSEventManager.OnMessageSendSuccess -= OnMessageSendSuccess;
		GSEventManager.OnMessageSendFail -= OnMessageSendFail;
		GSEventManager.OnMessageSendCancel -= OnMessageSendCancel;
	}
}
