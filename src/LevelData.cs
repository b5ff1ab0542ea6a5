using System.Collections.Generic;
using System.Xml;
using System.Globalization;

/// <summary>
/// One level, read from the children of its &lt;level&gt; record: &lt;setId&gt; (the set whose
/// background and shape defaults it uses), &lt;settings&gt;, &lt;shape&gt;, then any number of
/// &lt;str&gt; stars, &lt;ob&gt; obstacles and &lt;bn&gt; bonuses ("type,percentage"), and a
/// &lt;boss&gt; on boss levels. boss stays null on other levels.
/// </summary>
[System.Serializable]
public class LevelData
{
	public int setId;
	public LevelSettings settings;
	public LevelShapeData shape;
	public List<LevelStarData> stars = new List<LevelStarData>();
	public List<LevelObstacleData> obstacles = new List<LevelObstacleData>();
	public List<LevelBonusData> bonuses = new List<LevelBonusData>();
	public LevelBossData boss;

	public LevelData(XmlNodeList xmlNodes)
	{
		foreach (XmlNode node in xmlNodes)
		{
			switch (node.Name)
			{
			case "setId":		setId = int.Parse(node.InnerText); break;
			case "settings":	settings = new LevelSettings(node.ChildNodes); break;
			case "shape":		shape = new LevelShapeData(node.ChildNodes); break;
			case "str":			stars.Add(new LevelStarData(node.ChildNodes)); break;
			case "ob":			obstacles.Add(new LevelObstacleData(node.ChildNodes)); break;
			case "bn":
				string[] bonus = node.InnerText.Split(',');
				bonuses.Add(new LevelBonusData((BonusType) int.Parse(bonus[0]), float.Parse(bonus[1], CultureInfo.InvariantCulture)));
				break;
			case "boss":		boss = new LevelBossData(node.ChildNodes); break;
			}
		}
	}
}
