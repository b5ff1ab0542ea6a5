/*
 * A map roadblock button whose status (Unlocked, Current or Locked) comes from DataManager, with a
 * looping glow pulse while Current and up to avatars.Length friend avatars. UpdateRoadblock
 * refreshes status before avatars, because UpdateAvatars reads the stored status to decide how to
 * fill leftover slots. Event handlers react only to events matching the current level mode and
 * this roadblockId: a friend pass refreshes avatars and an unlock refreshes status.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class MapRoadblock : Button
{
	public enum MapRoadblockStatus { None, Locked, Unlocked, Current }

	private MapRoadblockStatus _status;

    private Sequence glowAnim;
    
    public string roadblockId;
    
    public Map map;
    
    public SpriteRenderer bgRenderer;

    public Color color { get { return bgRenderer.color; } set { bgRenderer.color = value; } }
    
    public Transform glow;
    
    public Sprite okAvatarSprite;

    public PlayerAvatar[] avatars = new PlayerAvatar[3];
    
    public MapRoadblockStatus status { get { return _status; } }

	public void UpdateRoadblock()
	{
		UpdateStatus ();
		UpdateAvatars ();
	}

    private void UpdateStatus()
    {
		DataManager dm = DataManager.Instance;
		// Unlocked wins; otherwise Current when the last finished level equals this roadblock's
		// unlock level, else Locked.
		MapRoadblockStatus s;
        if (dm.IsRoadblockUnlocked(roadblockId))
        {
			s = MapRoadblockStatus.Unlocked;
        }
		else if (dm.lastFinishedLevel == Roadblock.unlockLevels[roadblockId])
        {
			s = MapRoadblockStatus.Current;
        }
        else {
			s = MapRoadblockStatus.Locked;
		}

		// An unchanged status returns early, so the glow is not restarted on every refresh.
		if (s == _status)
			return;

		// Entering Current starts the pulse, leaving Current shrinks the glow away, and any other
		// change just hides it.
		if (s == MapRoadblockStatus.Current)
			StartGlowAnim();
		else if (_status == MapRoadblockStatus.Current)
			StopGlowAnim();
		else glow.gameObject.SetActive(false);

		_status = s;

		// Only the Current roadblock can be pressed.
		isDisabled = _status != MapRoadblockStatus.Current;
    }

    private void StartGlowAnim()
    {
        if (glowAnim != null)
            glowAnim.Kill();
		glow.gameObject.SetActive(true);

		glow.localScale = Vector3.one;
		// Scale goes from 1 to 1.1 and back over 1 s each, so one pulse takes 2 s, and loops of -1
		// repeat it without end.
		Tweener t1 = HOTween.To (glow, 1f, new TweenParms().Prop("localScale", new Vector3(1.1f, 1.1f, 1f)).Ease(Holoville.HOTween.EaseType.EaseInOutSine));
		Tweener t2 = HOTween.To (glow, 1f, new TweenParms().Prop("localScale", Vector3.one).Ease(Holoville.HOTween.EaseType.EaseInOutSine));
		glowAnim = new Sequence ();
		glowAnim.Append (t1);
		glowAnim.Append (t2);
		glowAnim.loops = -1;
		glowAnim.loopType = LoopType.Restart;
		glowAnim.Play ();
    }
    
    private void StopGlowAnim()
    {
        if (glowAnim == null)
            return;

		glowAnim.Kill ();
		glowAnim = null;
		// Shrinks to zero over 0.4 s and only then deactivates the glow.
		HOTween.To(glow, 0.4f, new TweenParms().Prop("localScale", Vector3.zero).Ease(Holoville.HOTween.EaseType.EaseOutSine).OnComplete(OnStopGlowAnimDidFinish));
    }

    private void OnStopGlowAnimDidFinish()
    {
        glow.gameObject.SetActive(false);
    }
    
	private void UpdateAvatars()
    {
		List<string> passes = DataManager.Instance.GetRoadblockFriendPasses(roadblockId);
        int avatarIndex = 0;
        int count = avatars.Length;
        
		if (passes != null)
        {
			for (int i = 0; i < passes.Count; ++i)
            {
				string passFacebookId = passes[i];
				// Empty ids are skipped without using a slot; with three slots and passes a,
				// empty, b, only slots 0 and 1 are filled.
				if (!string.IsNullOrEmpty(passFacebookId))
				{
	                avatars[avatarIndex].gameObject.SetActive(true);
	                avatars[avatarIndex].Init(passFacebookId, 57, 57);
	                avatarIndex++;
				}

                if (avatarIndex >= count)
                    break;
            }
        }

		// Leftover slots show okAvatarSprite when unlocked and are hidden otherwise.
		if (_status == MapRoadblockStatus.Unlocked) {
			for (int i = avatarIndex; i < count; ++i) {
				avatars [i].gameObject.SetActive(true);
				avatars [i].Init (okAvatarSprite);
			}
		}
        else {
            for (int i = avatarIndex; i < count; ++i)
                avatars[i].gameObject.SetActive(false);
        }
    }

	private void OnBecameVisible()
	{
		map.OnRoadblockVisible(this);
	}

	private void OnBecameInvisible()
    {
        map.OnRoadblockInvisible(this);
    }

	private void OnRoadblockFriendPassReceived (LevelMode levelMode, string aRoadblockId)
	{
		if (DataManager.Instance.currentLevelMode == levelMode && roadblockId == aRoadblockId) {
			UpdateAvatars ();
		}
	}

	private void OnRoadblockUnlocked (LevelMode levelMode, string aRoadblockId)
	{
		if (DataManager.Instance.currentLevelMode == levelMode && roadblockId == aRoadblockId) {
			UpdateStatus ();
		}
	}

	protected override void SubscribeEvent ()
	{
		base.SubscribeEvent ();
		EventManager.OnRoadblockFriendPassReceived += OnRoadblockFriendPassReceived;
		EventManager.OnRoadblockUnlocked += OnRoadblockUnlocked;
	}

	protected override void UnsubscribeEvent ()
	{
		base.UnsubscribeEvent ();
		EventManager.OnRoadblockFriendPassReceived -= OnRoadblockFriendPassReceived;
		EventManager.OnRoadblockUnlocked -= OnRoadblockUnlocked;
	}
}
