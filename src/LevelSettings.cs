using System.Xml;
using System.Globalization;

/// <summary>
/// A level's rules, read from its &lt;settings&gt; record: game mode (gm: 0 Standard, 1 Boss), the
/// share of the shape to leave (tp, 0..1), the slash limits (ts, and tsn in Ninja mode; 0 = no
/// limit), clouds (cl, "1" = on) and obstacle speeds per ObstacleType (os and ors, "iron,flatIron,
/// wood"; a missing or negative value means the basic settings' default).
/// </summary>
[System.Serializable]
public class LevelSettings
{
	public GameMode gameMode = GameMode.Standard;
	public float targetPercent;
	public int targetSlash;
	public int targetSlashInNinjaMode;
	public bool cloudEnabled;

	public float ironObstacleSpeed = -1f;
	public float flatIronObstacleSpeed = -1f;
	public float woodObstacleSpeed = -1f;
	public float ironObstacleRotationSpeed = -1f;
	public float flatIronObstacleRotationSpeed = -1f;
	public float woodObstacleRotationSpeed = -1f;

	public LevelSettings(XmlNodeList xmlNodes)
	{
		foreach (XmlNode node in xmlNodes)
		{
			switch (node.Name)
			{
			case "gm":	gameMode = (GameMode) int.Parse(node.InnerText); break;
			case "tp":	targetPercent = float.Parse(node.InnerText, CultureInfo.InvariantCulture); break;
			case "ts":	targetSlash = int.Parse(node.InnerText); break;
			case "tsn":	targetSlashInNinjaMode = int.Parse(node.InnerText); break;
			case "cl":	cloudEnabled = node.InnerText == "1"; break;
			case "os":
				float[] speeds = Ixtefen.Utils.ConvertToFloatArray(node.InnerText);
				ironObstacleSpeed = speeds[(int)ObstacleType.Iron - 1];
				flatIronObstacleSpeed = speeds[(int)ObstacleType.FlatIron - 1];
				woodObstacleSpeed = speeds[(int)ObstacleType.Wood - 1];
				break;
			case "ors":
				float[] rotationSpeeds = Ixtefen.Utils.ConvertToFloatArray(node.InnerText);
				ironObstacleRotationSpeed = rotationSpeeds[(int)ObstacleType.Iron - 1];
				flatIronObstacleRotationSpeed = rotationSpeeds[(int)ObstacleType.FlatIron - 1];
				woodObstacleRotationSpeed = rotationSpeeds[(int)ObstacleType.Wood - 1];
				break;
			}
		}
	}
}
