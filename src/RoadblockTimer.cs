/// <summary>
/// The wait on a roadblock: when it is up the roadblock item is refilled and the roadblock unlocks
/// (DataManager.OnTimerIsUp).
/// </summary>
public class RoadblockTimer : InGameItemTimer
{
	private LevelMode _levelMode;
	private string _roadblockId;

	public RoadblockTimer(string name, LevelMode levelMode, string roadblockId, InGameItem item) : base(name, item)
	{
		_levelMode = levelMode;
		_roadblockId = roadblockId;
	}

	public LevelMode levelMode
	{
		get { return _levelMode; }
	}

	public string roadblockId
	{
		get { return _roadblockId; }
	}
}
