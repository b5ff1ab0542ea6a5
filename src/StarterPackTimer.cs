/// <summary>
/// The lifetime of a starter pack offer; when it ends the offer expires.
/// </summary>
public class StarterPackTimer : Timer
{
	private int _starterPackId;

	public StarterPackTimer(string name, long endTime, int starterPackId) : base(name, endTime)
	{
		_starterPackId = starterPackId;
	}

	public int starterPackId
	{
		get { return _starterPackId; }
	}

	protected override void TimeIsUp(long now)
	{
		base.TimeIsUp(now);
		EventManager.StarterPackExpired(_starterPackId);
	}
}
