/*
 * Lists the player's pending social messages in a scrollable popup and lets them be accepted one
 * at a time or all at once. Messages come from SocialManager and are reloaded on open when the
 * last load is over 10 seconds old. Each GSEventManager update makes UpdateContent destroy and
 * rebuild the item list. Accepting hands messages to FBMessenger, and status changes come back
 * through OnMessageStatusChanged, which shows or hides Accept All depending on whether any item is
 * Ready.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using TMPro;
using Ixtefen;

public class MessagesContent : PopupContent {
	/// <summary>
	/// Vertical gap between message items, and the gap term in the scroll length.
	/// </summary>
	private const float itemSpace = 0.1f;
	/// <summary>
	/// Top margin above the first item; it is also the duration of each Accept All scale tween.
	/// </summary>
	private const float contentOffset = 0.25f;

	[Header("Linked Objects")]
	public TextMeshPro labelTitle;
	public TextMeshPro labelDesc;
    public Scroller scroller;
    public Transform scrollContent;
    public StandardButton btnAcceptAll;
	
	[Header("Prefabs")]
	public MessagesContentItem messageItemPrefab;
    
    private FBMessenger fbMessenger;
    private SocialManager socialManager;
	private List<MessagesContentItem> messageItems = new List<MessagesContentItem>();
	private List<ISMessages.Message> messages;
	private bool isInputEnabled = true;
	/// <summary>
	/// Starts true so that the first CheckMessagesStatus can hide the button; ShowAcceptAllButton
	/// returns early while this is already true.
	/// </summary>
	private bool isAcceptAllButtonVisible = true;
    /// <summary>
    /// The running show or hide sequence, killed before another starts so two tweens never drive
    /// the scale at once.
    /// </summary>
    private Sequence acceptAllButtonSeq;
    
    private void Awake() {
        fbMessenger = FBMessenger.Instance;
        socialManager = SocialManager.Instance;
         
        // Update messages if older than 10 seconds
        long diff = Utils.GetGMTInSeconds() - socialManager.messagesLastUpdateTime;
        if (diff > 10) {
            socialManager.LoadMessages();
        }
        
        scroller.SetScrollCamera(Camera.main);
    }

    /// <summary>
    /// Needs Awake to have run, since UpdateContent reads socialManager.
    /// </summary>
    public void Init() {
		popup.SetTitleText(I2.Loc.LocalizationManager.GetTermTranslation("MESSAGES/TITLE"));
		 
		labelTitle.text = I2.Loc.LocalizationManager.GetTermTranslation("MESSAGES/TITLE_2");
		btnAcceptAll.text = I2.Loc.LocalizationManager.GetTermTranslation("BUTTON/ACCEPT_ALL");
        
        UpdateContent();
        
        LogEvent("Open");
    }
    
    /// <summary>
    /// Only messages whose processing has not completed get an item; finished ones drop out on the
    /// next rebuild.
    /// </summary>
    private void UpdateContent() {
		ClearMessageItems();
		
        int sentMessageCount = 0;
        float itemHeight = 0;
        
		messages = socialManager.messages;
        
		if (messages != null && messages.Count > 0) {
			// Items stack downward from -0.25. With heights 1.0 and 0.8, the first centre is at
			// -0.75 and the second at -0.25 - 1.1 - 0.4 = -1.75.
			float y = -contentOffset;
			
			for (int i = 0; i < messages.Count; i++) {
				ISMessages.Message message = messages[i];

                if (!message.messageCompletedProcessing) {
    				MessagesContentItem item = Instantiate(messageItemPrefab).transform.GetComponent<MessagesContentItem>();
    				item.transform.parent = scrollContent;
					item.Init(message, this, scroller);

					float height = item.size.y;
					item.position = new Vector3(0, y - height * 0.5f, 0);
					y -= height + itemSpace;
					itemHeight += height;

                    // Items built while input is off start inactive, because OnButtonStatusChanged
                    // only reached the items that existed at that time.
                    if (!isInputEnabled) {
                        item.isActive = false;
                    }
    				
    				messageItems.Add(item);
                    sentMessageCount++;
                }
			}
		}
        
        if (sentMessageCount > 1) {
            labelDesc.text = string.Format(I2.Loc.LocalizationManager.GetTermTranslation("MESSAGES/X_NEW_MESSAGES"), sentMessageCount);
        }
        else if (sentMessageCount == 1) {
            labelDesc.text = string.Format(I2.Loc.LocalizationManager.GetTermTranslation("MESSAGES/X_NEW_MESSAGE"), sentMessageCount);
        }
        else {
            labelDesc.text = I2.Loc.LocalizationManager.GetTermTranslation("MESSAGES/NO_MESSAGE");
        }
        
        // The scroll length is item heights plus gaps plus 0.5. With no items the gap term goes
        // negative, giving 0 - 0.1 + 0.5 = 0.4.
        scroller.contentSize = itemHeight + itemSpace * (sentMessageCount - 1) + 0.5f;

        // Runs after the rebuild so the Accept All button matches the new items.
        CheckMessagesStatus();
    }
	
	private void ClearMessageItems() {
		if (messageItems.Count == 0) {
			return;
		}
		
		foreach (MessagesContentItem item in messageItems) {
			Destroy(item.gameObject);
		}
		
		messageItems.Clear();
	}
    
    /// <summary>
    /// Sends every message not yet started or completed in one batch, then calls
    /// UpdateStatus(false) on each item still Ready. The event is logged whenever the list is
    /// non-empty, even if nothing was pending.
    /// </summary>
    private void AcceptAllMessages() {
        if (messages == null || messages.Count == 0) {
            return;
        }

        List<ISMessages.Message> messagesToBeProcessed = new List<ISMessages.Message>();
        for (int i = 0; i < messages.Count; i++) {
            ISMessages.Message message = messages[i];
            if (!message.messageStartedProcessing && !message.messageCompletedProcessing) {
                messagesToBeProcessed.Add(message);
            }
        }
        
        if (messagesToBeProcessed.Count > 0) {
            fbMessenger.ProcessMessages(messagesToBeProcessed);
        }
		
		foreach (MessagesContentItem item in messageItems) {
			if (item.status == MessagesContentItem.MessageItemStatus.Ready){
				item.UpdateStatus(false);
			}
		}
        
        LogEvent("AcceptAll");
    }
	
	private void CheckMessagesStatus() {
		bool anyMessageReady = false;
		
		if (messageItems != null && messageItems.Count > 0) {
			foreach (MessagesContentItem item in messageItems) {
				if (item.status == MessagesContentItem.MessageItemStatus.Ready) {
					anyMessageReady = true;
					break;
				}
			}
		}
		
		if (anyMessageReady) {
			ShowAcceptAllButton(true);
		}
		else {
			HideAcceptAllButton(true);
		}
	}
    
	#region Social Events
	
	/// <summary>
	/// Messages already started or completed are not handed to FBMessenger again, so repeated
	/// presses send a message once.
	/// </summary>
	public void OnMessageAccepted(ISMessages.Message message) {
		if (message.messageStartedProcessing || message.messageCompletedProcessing) {
			return;
		}
		
		// This local list shadows the messages field, which is left untouched.
		List<ISMessages.Message> messages = new List<ISMessages.Message>(1);
		messages.Add(message);
		fbMessenger.ProcessMessages(messages);
	}
    
    public void OnMessageStatusChanged(ISMessages.Message message) {
        CheckMessagesStatus();
    }
    
	# endregion
	
	private void On_ButtonUp(Button button) {
		if (button.buttonName == "AcceptAll") {
			AcceptAllMessages();
		}
	}
    
    #region Helper Methods

    /// <summary>
    /// Resets the scale to zero and pops it to 1.2 and then to 1, each step lasting contentOffset
    /// seconds. Input is enabled before the animation starts.
    /// </summary>
    private void ShowAcceptAllButton(bool withAnimation = true) {
        if (isAcceptAllButtonVisible) {
            return;
        }
        
        isAcceptAllButtonVisible = true;

		btnAcceptAll.isActive = true;
		btnAcceptAll.gameObject.SetActive(true);

        if (acceptAllButtonSeq != null) {
            HOTween.Kill(acceptAllButtonSeq);
            acceptAllButtonSeq = null;
        }

        Transform tform = btnAcceptAll.transform;
        if (withAnimation) {
            tform.localScale = Vector3.zero;
            Tweener jumpTweener = HOTween.To(tform, contentOffset, new TweenParms().Prop("localScale", new Vector3(1.2f, 1.2f, 1)).Ease(EaseType.EaseInOutSine));
            Tweener finalTweener = HOTween.To(tform, contentOffset, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseInOutSine));
            
            acceptAllButtonSeq = new Sequence(new SequenceParms().OnComplete(OnAcceptAllButtonShowAnimDidFinish));
            acceptAllButtonSeq.Append(jumpTweener);
            acceptAllButtonSeq.Append(finalTweener);
            acceptAllButtonSeq.Play();
        }
        else {
            tform.localScale = Vector3.one;
        }
    }
    
    private void OnAcceptAllButtonShowAnimDidFinish() {
        acceptAllButtonSeq = null;
    }

    /// <summary>
    /// Input is cut at once, but the object is deactivated only when the shrink finishes, or
    /// immediately when there is no animation.
    /// </summary>
    private void HideAcceptAllButton(bool withAnimation = true) {
        if (!isAcceptAllButtonVisible) {
            return;
        }
        
        isAcceptAllButtonVisible = false;

		if (acceptAllButtonSeq != null) {
            HOTween.Kill(acceptAllButtonSeq);
            acceptAllButtonSeq = null;
        }
        
		if (withAnimation) {
            btnAcceptAll.isActive = false;

			Transform tform = btnAcceptAll.transform;
            Tweener jumpTweener = HOTween.To(tform, contentOffset, new TweenParms().Prop("localScale", new Vector3(1.2f, 1.2f, 1)).Ease(EaseType.EaseInOutSine));
            Tweener finalTweener = HOTween.To(tform, contentOffset, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.EaseInOutSine));
            
            acceptAllButtonSeq = new Sequence(new SequenceParms().OnComplete(OnAcceptAllButtonHideAnimDidFinish));
            acceptAllButtonSeq.Append(jumpTweener);
            acceptAllButtonSeq.Append(finalTweener);
            acceptAllButtonSeq.Play();
		}
		else {
			btnAcceptAll.gameObject.SetActive(false);
		}
	}
	
    private void OnAcceptAllButtonHideAnimDidFinish() {
        acceptAllButtonSeq = null;
        btnAcceptAll.gameObject.SetActive(false);
    }
    
	/// <summary>
	/// Produces names such as Social:Messages:Open, AcceptAll or Close.
	/// </summary>
	private void LogEvent(string eventName) {
		AnalyticsManager.LogEvent("Social:Messages:" + eventName);
	}
	
	#endregion
	
	#region PopupContent
	
	/// <summary>
	/// isInputEnabled is stored so that items built later by UpdateContent start in the same state.
	/// </summary>
	public override void OnButtonStatusChanged(bool enabled) {
		isInputEnabled = enabled;
		
		btnAcceptAll.isActive = enabled;
		scroller.inputEnabled = enabled;
		
		foreach (MessagesContentItem item in messageItems) {
			item.isActive = enabled;
		}
	}
	
	public override void OnCloseButtonPressed() {
		base.OnCloseButtonPressed();
		
		LogEvent("Close");
	}
	
	#endregion
    
	#region Event Subscription
	
    /// <summary>
    /// Every update discards all existing items and rebuilds the list.
    /// </summary>
    private void OnMessagesUpdated() {
        UpdateContent();
    }
    
    /// <summary>
    /// Subscribed only while enabled; OnDisable and OnDestroy both remove the handler.
    /// </summary>
    private void OnEnable() {
        GSEventManager.OnMessagesUpdated += OnMessagesUpdated;
    }

    private void OnDisable() {
        UnsubscribeEvent();
    }
    
    private void OnDestroy() {
        UnsubscribeEvent();
    }
    
    private void UnsubscribeEvent() {
        GSEventManager.OnMessagesUpdated -= OnMessagesUpdated;
    }
    
    #endregion
}
