/// <summary>
/// A bonus a level can throw: a slice that removes at least percentage of the remaining area (the
/// removed area over the area left) may throw it.
/// </summary>
public class BonusSettings
{
	public BonusType type;
	public float percentage;

	public BonusSettings(BonusType type, float percentage)
	{
		this.type = type;
		this.percentage = percentage;
	}
}
