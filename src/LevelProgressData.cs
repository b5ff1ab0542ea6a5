/// <summary>
/// The stars and score recorded for one level in one level mode.
/// </summary>
public class LevelProgressData
{
	private int _stars;
	private int _score;

	public LevelProgressData(int stars, int score)
	{
		_stars = stars;
		_score = score;
	}

	public int stars
	{
		get { return _stars; }
	}

	public int score
	{
		get { return _score; }
	}

	public void Change(int stars, int score)
	{
		_stars = stars;
		_score = score;
	}
}
