using System.Xml;

/// <summary>
/// Attributes of the bossBoosters section: how many times the boss booster helper may be offered
/// (maxPromptCount, 0 = no limit) and after how many failed boss fights
/// (bossFightFailCountToShow). A missing attribute reads 0.
/// </summary>
public class BossBoosterSettings
{
	private int _maxPromptCount;
	private int _bossFightFailCountToShow;

	public BossBoosterSettings(XmlNode xmlNode)
	{
		_maxPromptCount = ReadInt(xmlNode, "maxPromptCount");
		_bossFightFailCountToShow = ReadInt(xmlNode, "bossFightFailCountToShow");
	}

	public int maxPromptCount
	{
		get { return _maxPromptCount; }
	}

	public int bossFightFailCountToShow
	{
		get { return _bossFightFailCountToShow; }
	}

	private static int ReadInt(XmlNode xmlNode, string name)
	{
		XmlNode attribute = xmlNode.Attributes.GetNamedItem(name);
		return attribute != null ? int.Parse(attribute.Value) : 0;
	}
}
