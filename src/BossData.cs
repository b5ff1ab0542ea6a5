using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using Ixtefen;

/// <summary>
/// A boss from the bosses section: &lt;boss type="Iron"&gt; (a BossType name) holding one
/// &lt;level&gt; per boss level 1, 2, 3 in order. Each level has &lt;hitPoint&gt;, the
/// action wait ranges per boss state (&lt;actionTimeMin&gt;, &lt;actionTimeMax&gt;, comma lists)
/// and &lt;actionOnceRatio&gt;, plus &lt;other&gt;, the boss type's own settings.
/// </summary>
public class BossData
{
	public class BossSettings
	{
		public float hitPoint;
		public float[] actionTimeMax;
		public float[] actionTimeMin;
		public float[] actionOnceRatio;
		public XmlNode otherXML;

		public BossSettings(XmlNode node)
		{
			// Without an <other> element the level element itself is handed on.
			otherXML = node;
			foreach (XmlNode child in node.ChildNodes)
			{
				switch (child.Name)
				{
				case "hitPoint":		hitPoint = float.Parse(child.InnerText, CultureInfo.InvariantCulture); break;
				case "actionTimeMax":	actionTimeMax = Utils.ConvertToFloatArray(child.InnerText); break;
				case "actionTimeMin":	actionTimeMin = Utils.ConvertToFloatArray(child.InnerText); break;
				case "actionOnceRatio":	actionOnceRatio = Utils.ConvertToFloatArray(child.InnerText); break;
				case "other":			otherXML = child; break;
				}
			}
		}
	}

	private BossType _type = BossType.None;
	private List<BossSettings> _settings = new List<BossSettings>();

	/// <summary>
	/// An unknown type name gives BossType.None.
	/// </summary>
	public BossData(XmlNode xmlNode)
	{
		XmlNode typeAttribute = xmlNode.Attributes != null ? xmlNode.Attributes.GetNamedItem("type") : null;
		if (typeAttribute == null || !Enum.TryParse(typeAttribute.Value, out _type))
			_type = BossType.None;

		foreach (XmlNode child in xmlNode.ChildNodes)
		{
			if (child.Name == "level")
				_settings.Add(new BossSettings(child));
		}
	}

	public BossType type
	{
		get { return _type; }
	}

	/// <summary>
	/// level is the boss level, 1 to the number of levels given.
	/// </summary>
	public BossSettings GetBossSettings(int level)
	{
		return _settings[level - 1];
	}
}
