using System.Xml;
using System.Globalization;

/// <summary>
/// One boss booster level from the bossBoosters section: &lt;booster key="K"&gt; with
/// &lt;cost&gt;, &lt;type&gt; (the coin type, 0 Soft, 1 Hard) and &lt;power&gt;, the boss damage
/// per whole shape cut away.
/// </summary>
public class BossBoosterData
{
	private string _key;
	private int _cost;
	private CoinType _coinType = CoinType.Soft;
	private float _power;

	public BossBoosterData(XmlNode xmlNode)
	{
		_key = xmlNode.Attributes.GetNamedItem("key").Value;
		foreach (XmlNode node in xmlNode.ChildNodes)
		{
			switch (node.Name)
			{
			case "cost":	_cost = int.Parse(node.InnerText); break;
			case "type":	_coinType = (CoinType) int.Parse(node.InnerText); break;
			case "power":	_power = float.Parse(node.InnerText, CultureInfo.InvariantCulture); break;
			}
		}
	}

	public string key
	{
		get { return _key; }
	}

	public int cost
	{
		get { return _cost; }
	}

	public CoinType coinType
	{
		get { return _coinType; }
	}

	public float power
	{
		get { return _power; }
	}
}
