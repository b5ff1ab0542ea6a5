/*
 * Reads one coin purchase offer from an XML element into read-only fields. The id comes from an
 * attribute, and name, sprite, amount and cost come from child elements. Child elements with other
 * names are ignored, and a missing child leaves its field null or 0.
 */
using System.Xml;

public class CoinPurchaseSettings
{
    protected string _id;
    protected string _name;
    protected string _spriteName;
    protected int _amount;
    protected int _cost;

    public CoinPurchaseSettings(XmlNode xmlNode)
    {
        // GetNamedItem returns null when the id attribute is absent, so reading Value then throws.
        _id = xmlNode.Attributes.GetNamedItem("id").Value;
        foreach (XmlNode childNode in xmlNode.ChildNodes)
        {
            switch (childNode.Name)
            {
                case("name"):
                {
                    _name = childNode.InnerText;
                    break;
                }
                case("sprite"):
                {
                    _spriteName = childNode.InnerText;
                    break;
                }
                case("amount"):
                {
                    // int.Parse throws on text that is not a whole number, so one bad amount or
                    // cost aborts the whole constructor.
                    _amount = int.Parse(childNode.InnerText);
                    break;
                }
                case("cost"):
                {
                    _cost = int.Parse(childNode.InnerText);
                    break;
                }
            }
        }
    }

    public string id {
        get { return _id; }
    }

    public string name {
        get { return _name; }
    }

    public string spriteName {
        get { return _spriteName; }
    }

    public int amount {
        get { return _amount; }
    }

    public int cost {
        get { return _cost; }
    }
}
