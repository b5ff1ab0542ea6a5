using Ixtefen;

/// <summary>
/// Ends when the item's next refill period is over (fill start time plus the time cost). When time
/// is up the listeners refill the item; while the item is still below its maximum the timer runs on
/// to the next period instead of ending.
/// </summary>
public class InGameItemTimer : Timer
{
	private InGameItem _item;

	public InGameItemTimer(string name, InGameItem item) : base(name)
	{
		_item = item;
	}

	public InGameItem item
	{
		get { return _item; }
	}

	/// <summary>
	/// An end time given by SetEndTime is kept; otherwise it is taken from the item.
	/// </summary>
	public override void StartTimer()
	{
		if (_endTime <= 0)
			_endTime = GetNextFillTime();

		base.StartTimer();
	}

	/// <summary>
	/// A stopped timer forgets its end time, so the next start reads the item again.
	/// </summary>
	public override void StopTimer()
	{
		base.StopTimer();
		_endTime = 0;
	}

	protected override void TimeIsUp(long now)
	{
		// Runs on before the listeners refill the item, so whoever hears of the refill sees the
		// next period counting; it ends if the refill filled the item or stopped the timer.
		if (isRefilling)
		{
			_endTime += _item.settings.timeCost.amount;
			_isTimeUp = false;
		}

		base.TimeIsUp(now);

		if (_isRunning && isRefilling)
			_endTime = GetNextFillTime();
		else
			_isTimeUp = true;
	}

	/// <summary>
	/// The item fills by time and is still below its maximum.
	/// </summary>
	private bool isRefilling
	{
		get { return _item.settings.timeCost.autoFillEnabled && _item.count < _item.settings.maxAmount; }
	}

	/// <summary>
	/// An item without a fill start time starts its period now.
	/// </summary>
	private long GetNextFillTime()
	{
		long startTime = _item.fillStartTime > 0 ? _item.fillStartTime : Utils.GetGMTInSeconds();
		return startTime + _item.settings.timeCost.amount;
	}
}
