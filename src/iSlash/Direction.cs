namespace iSlash
{
	/// <summary>
	/// Direction of a movement: Normal runs forward along a path or to the right on screen, Reverse
	/// the other way.
	/// </summary>
	public enum Direction
	{
		Normal,
		Reverse
	}
}
