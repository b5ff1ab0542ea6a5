/*
 * Holds an item's count and fill start time, which Unity serializes. It also links a settings
 * object that is not serialized, so after deserialization that link is null until _SetSettings
 * runs again.
 */
using System;
using UnityEngine;

[Serializable]
public class InGameItem
{
	[SerializeField]
	private int _count;
	[SerializeField]
	private long _fillStartTime;

	[NonSerialized]
	private InGameItemSettings _settings;

    public InGameItem(int count, long fillStartTime, InGameItemSettings settings)
    {
    	// Only the constructor clamps count; _Change clamps just the fill time.
    	if (count < 0) count = 0;
        _count = count;
        _fillStartTime = fillStartTime;
        if (settings != null) _SetSettings(settings);
    }

    public int count {
    	get { return _count; }
    }

    public long fillStartTime {
    	get { return _fillStartTime; }
    }

    public InGameItemSettings settings {
    	get { return _settings; }
    }

    public void _Change(int count, long fillStartTime, bool silence = false)
    {
    	_count = count;
        if (fillStartTime < 0L) fillStartTime = 0L;
    	_fillStartTime = fillStartTime;

    	if (!silence) EventManager.InGameItemChanged(this);
    }

    public void _SetSettings(InGameItemSettings settings)
    {
    	// Sets the back link first, so the settings object can raise change events that name this
    	// item.
    	settings._SetInGameItem(this);
    	_settings = settings;
    }
}
