/*
 * Price of an item purchase: the coin type, the coin cost and how many items it buys. It is built
 * either from XML child elements or from explicit values, and it can be adjusted later through
 * _Change.
 */
using System.Xml;

public class InGameItemCost
{
    private int _cost;
    private int _itemCount;
    /// <summary>
    /// Stays Hard when the XML has no type element.
    /// </summary>
    private CoinType _coinType = CoinType.Hard;

    public InGameItemCost(XmlNodeList nodeList)
    {
        foreach (XmlNode node in nodeList)
        {
            switch (node.Name)
            {
                case("type"):
                {
                    // The type element holds the enum's numeric value, and casting an int to an
                    // enum does not check the range.
                    _coinType = (CoinType)int.Parse(node.InnerText);
                    break;
                }
                case("amount"):
                {
                    _cost = int.Parse(node.InnerText);
                    break;
                }
                case("itemCount"):
                {
                    _itemCount = int.Parse(node.InnerText);
                    break;
                }
            }
        }
    }

    public InGameItemCost(CoinType coinType, int cost, int purchaseAmount)
    {
        _coinType = coinType;
        _cost = cost;
        _itemCount = purchaseAmount;
    }

    public CoinType coinType {
        get { return _coinType; }
    }

    public int cost {
    	get { return _cost; }
    }

    public int itemCount {
    	get { return _itemCount; }
    }

    /// <summary>
    /// Arguments of 0 or less keep the current value, so callers pass -1 to change one field only;
    /// for example, _Change(-1, 5) sets itemCount to 5 and leaves cost alone.
    /// </summary>
    public void _Change(int amount, int itemCount)
    {
        if (amount > 0) _cost = amount;
        if (itemCount > 0) _itemCount = itemCount;
    }
}
