/*
 * A scroller row holding a checkbox, an avatar and a trimmed display name, which reports its
 * button presses to the FriendListContent that created it. Its checkbox is hidden while the row is
 * off-screen and disabled while the list scrolls, and isActive lets the list lock it as well.
 */
using UnityEngine;

public class FriendListContentItem : ScrollerItem
{
	[Header("Linked Objects")]
	public Checkbox checkbox;
	public PlayerAvatar avatar;
	public TextMesh label;
	
	private string _facebookId;
	private FriendListContent friendListContent;
	
	public string facebookId
	{
		get { return _facebookId; }
	}
	
	public bool isChecked
	{
		get { return checkbox.isChecked; }
		set { checkbox.isChecked = value; }
	}
	
	private bool _isActive = true;
	
	public bool isActive
	{
		get { return _isActive; }
		set
		{
			// Forwards only real changes, so repeated calls with the same value leave the checkbox
			// alone.
			if (_isActive != value)
			{
				_isActive = value;
				checkbox.isActive = value;
			}
		}
	}
	
	/// <summary>
	/// Calls the base Init with size (0, .87) and the scroller, then requests a 57 by 57 avatar for
	/// the id.
	/// </summary>
	public void Init(string facebookId, string displayName, bool isChecked, FriendListContent content, Scroller scroller)
	{
		Init(new Vector2(0, .87f), scroller);
		
		_facebookId = facebookId;
		checkbox.isChecked = isChecked;
		friendListContent = content;
		
		avatar.Init(facebookId, 57, 57);
		
		label.text = Ixtefen.StringUtils.TrimPlayerName(displayName);
	}
	
	/// <summary>
	/// Any button-up on this row is reported to the list. Before Init there is no list to tell, so
	/// the press is ignored.
	/// </summary>
	private void On_ButtonUp(Button button)
	{
		if (friendListContent != null)
		{
			friendListContent.OnFriendListItemStatusChanged(this);
		}
	}
	
	protected override void OnVisible()
	{
		base.OnVisible();
		checkbox.gameObject.SetActive(true);
	}
	
	protected override void OnInvisible()
	{
		base.OnInvisible();
		checkbox.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Turns the checkbox off for the length of a scroll, and OnScrollStop turns it back on.
	/// </summary>
	protected override void OnScrollStart(Scroller scroller)
	{
		base.OnScrollStart(scroller);
		checkbox.isActive = false;
	}
	
	protected override void OnScrollStop(Scroller scroller)
	{
		base.OnScrollStop(scroller);
		checkbox.isActive = true;
	}
}
