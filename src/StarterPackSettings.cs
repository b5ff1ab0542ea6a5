using System.Collections.Generic;
using System.Xml;
using Ixtefen;

/// <summary>
/// The starter pack offer from the offerSettings section: what the pack holds, how long an offer
/// lasts (seconds), the pause between offers (seconds), the last finished level each offer waits
/// for, and each offer's discount in percent.
/// </summary>
public class StarterPackSettings
{
	private int _coinCount;
	private BoosterType[] _boosters = new BoosterType[0];
	private int[] _boosterCounts = new int[0];
	private int[] _discountPercents;
	private long _lifetime;
	private long _minTimeBetweenOffers;
	private int[] _offerLevels = new int[0];

	public StarterPackSettings(XmlNodeList nodeList)
	{
		foreach (XmlNode node in nodeList)
		{
			switch (node.Name)
			{
				case ("coinCount"):
					_coinCount = int.Parse(node.InnerText);
					break;
				case ("boosters"):
				{
					// Each child is named by its BoosterType, with the count as text: <Bomb>2</Bomb>.
					List<BoosterType> boosters = new List<BoosterType>();
					List<int> counts = new List<int>();
					foreach (XmlNode boosterNode in node.ChildNodes)
					{
						BoosterType type = Booster.GetType(boosterNode.Name);
						if (type == BoosterType.None)
							continue;
						boosters.Add(type);
						counts.Add(int.Parse(boosterNode.InnerText));
					}
					_boosters = boosters.ToArray();
					_boosterCounts = counts.ToArray();
					break;
				}
				case ("discountPercents"):
					_discountPercents = Utils.ConvertToIntArray(node.InnerText);
					break;
				case ("lifetime"):
					_lifetime = long.Parse(node.InnerText);
					break;
				case ("minTimeBetweenOffers"):
					_minTimeBetweenOffers = long.Parse(node.InnerText);
					break;
				case ("offerLevels"):
					_offerLevels = Utils.ConvertToIntArray(node.InnerText);
					break;
			}
		}
	}

	public int coinCount
	{
		get { return _coinCount; }
	}

	public BoosterType[] boosters
	{
		get { return _boosters; }
	}

	public int[] boosterCounts
	{
		get { return _boosterCounts; }
	}

	public int[] discountPercents
	{
		get { return _discountPercents; }
	}

	public long lifetime
	{
		get { return _lifetime; }
	}

	public long minTimeBetweenOffers
	{
		get { return _minTimeBetweenOffers; }
	}

	public int[] offerLevels
	{
		get { return _offerLevels; }
	}
}
