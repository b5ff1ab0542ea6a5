using Ixtefen;

/// <summary>
/// A countdown to an end time in GMT seconds, ticked by MainTimer. When the end time is reached it
/// is marked time up and raises EventManager.TimerIsUp; MainTimer then drops it.
/// </summary>
public class Timer
{
	protected string _name;
	protected long _endTime;
	protected bool _isRunning;
	protected bool _isTimeUp;

	public Timer(string name, long endTime = 0)
	{
		_name = name;
		_endTime = endTime;
	}

	public string name
	{
		get { return _name; }
	}

	public long endTime
	{
		get { return _endTime; }
	}

	public bool isRunning
	{
		get { return _isRunning; }
	}

	public bool isTimeUp
	{
		get { return _isTimeUp; }
	}

	public void SetEndTime(long endTime)
	{
		_endTime = endTime;
	}

	public virtual void StartTimer()
	{
		_isRunning = true;
		_isTimeUp = false;
	}

	public virtual void StopTimer()
	{
		_isRunning = false;
	}

	public void Update(long now)
	{
		if (!_isRunning || _isTimeUp || now < _endTime)
			return;

		_isTimeUp = true;
		TimeIsUp(now);
	}

	protected virtual void TimeIsUp(long now)
	{
		EventManager.TimerIsUp(this);
	}

	/// <summary>
	/// Seconds left until the end time, never below zero.
	/// </summary>
	public long GetRemainingTime()
	{
		long remaining = _endTime - Utils.GetGMTInSeconds();
		return remaining > 0 ? remaining : 0;
	}

	public void GetTime(out int hour, out int min, out int sec)
	{
		long remaining = GetRemainingTime();
		hour = (int)(remaining / 3600);
		min = (int)(remaining % 3600 / 60);
		sec = (int)(remaining % 60);
	}

	public void GetTimeWithDay(out int day, out int hour, out int min)
	{
		long remaining = GetRemainingTime();
		day = (int)(remaining / 86400);
		hour = (int)(remaining % 86400 / 3600);
		min = (int)(remaining % 3600 / 60);
	}
}
