using System.Xml;

/// <summary>
/// Refill over time: every "amount" seconds "itemCount" items are added, up to "maxAutoFill".
/// Without a period or an item count the item does not refill.
/// </summary>
public class InGameItemTimeCost
{
	private int _amount;
	private int _itemCount;
	private int _maxAutoFillCount;

	public InGameItemTimeCost(XmlNodeList nodeList)
	{
		foreach (XmlNode node in nodeList)
		{
			switch (node.Name)
			{
				case ("amount"):
				{
					_amount = int.Parse(node.InnerText);
					break;
				}
				case ("itemCount"):
				{
					_itemCount = int.Parse(node.InnerText);
					break;
				}
				case ("maxAutoFill"):
				{
					_maxAutoFillCount = int.Parse(node.InnerText);
					break;
				}
			}
		}
	}

	/// <summary>
	/// The refill period in seconds.
	/// </summary>
	public int amount
	{
		get { return _amount; }
	}

	public int itemCount
	{
		get { return _itemCount; }
	}

	public int maxAutoFillCount
	{
		get { return _maxAutoFillCount; }
	}

	public bool autoFillEnabled
	{
		get { return _amount > 0 && _itemCount > 0; }
	}

	/// <summary>
	/// A negative value keeps the current one.
	/// </summary>
	public void _Change(int amount, int itemCount, int maxAutoFillCount)
	{
		if (amount >= 0) _amount = amount;
		if (itemCount >= 0) _itemCount = itemCount;
		if (maxAutoFillCount >= 0) _maxAutoFillCount = maxAutoFillCount;
	}
}
