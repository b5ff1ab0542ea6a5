/*
 * Parses an item's configuration from an XML element identified by its key attribute: display
 * name, normal, special and time costs, and start and maximum amounts. It keeps a back reference
 * to its InGameItem, set by InGameItem._SetSettings, and _Change passes that reference to the
 * item-changed event. The cost objects are changed in place by _Change.
 */
using System.Xml;

public class InGameItemSettings
{
    /// <summary>
    /// Null until InGameItem._SetSettings links this object; _Change hands it to the event as it
    /// is.
    /// </summary>
    private InGameItem inGameItem;
    private string _key;
    private string _name;
    private InGameItemCost _cost;
    private InGameItemCost _specialCost;
    private InGameItemTimeCost _timeCost;
    /// <summary>
    /// Both amounts stay 0 when the settings element or its children are absent.
    /// </summary>
    private int _firstStartAmount = 0;
    private int _maxAmount = 0;

    public InGameItemSettings(XmlNode xmlNode)
    {
        _key = xmlNode.Attributes.GetNamedItem("key").Value;
        foreach (XmlNode childNode in xmlNode.ChildNodes)
        {
            switch (childNode.Name)
            {
                case("name"):
                {
                    _name = childNode.InnerText;
                    break;
                }
                case("cost"):
                {
                    // Child order does not matter here; a repeated normal, special or time element
                    // replaces the earlier one.
                    foreach (XmlNode subChildNode in childNode.ChildNodes)
                    {
                        switch (subChildNode.Name)
                        {        
                            case("normal"):
                            {
                              	_cost = new InGameItemCost(subChildNode.ChildNodes);
                                break;
                            }
                            case("special"):
                            {
                              	_specialCost = new InGameItemCost(subChildNode.ChildNodes);
                                break;
                            }
                            case("time"):
                            {
                              	_timeCost = new InGameItemTimeCost(subChildNode.ChildNodes);
                                break;
                            }
                        }
                    }

                    // With no special element, the special cost becomes a separate copy of the
                    // normal cost, so later changes to one leave the other alone. This step reads
                    // _cost, so a cost element without a normal child throws here.
                    if (_specialCost == null)
                    {
                        _specialCost = new InGameItemCost(_cost.coinType, _cost.cost, _cost.itemCount);
                    }
                    break;
                }
                case("settings"):
                {
                    foreach (XmlNode subChildNode in childNode.ChildNodes)
                    {
                        switch (subChildNode.Name)
                        {        
                            case("firstStartAmount"):
                            {
                              	_firstStartAmount = int.Parse(subChildNode.InnerText);
                                break;
                            }
                            case("maxAmount"):
                            {
                              	_maxAmount = int.Parse(subChildNode.InnerText);
                                break;
                            }
                        }
                    }
                    break;
                }
            }
        }
    }

    public string key {
    	get { return _key; }
    }

    public string name {
    	get { return _name; }
    }

    public InGameItemCost cost {
    	get { return _cost; }
    }

    public InGameItemCost specialCost {
    	get { return _specialCost; }
    }

    public InGameItemTimeCost timeCost {
    	get { return _timeCost; }
    }

    public int firstStartAmount {
    	get { return _firstStartAmount; }
    }

    public int maxAmount {
    	get { return _maxAmount; }
    }

    /// <summary>
    /// Negative maxAmount and maxAutoFillCount are clamped to 0. Item counts of 0 or less,
    /// including the -1 defaults, leave that cost unchanged. For example, _Change(10, 3) sets the
    /// maximum to 10, passes 3 to the time cost and touches neither item count.
    /// </summary>
    public void _Change(int maxAmount, int maxAutoFillCount, int costItemCount = -1, int specialCostItemCount = -1, bool silence = false)
    {
        if (maxAmount < 0) maxAmount = 0;
        if (maxAutoFillCount < 0) maxAutoFillCount = 0;
		_maxAmount = maxAmount;

        if (costItemCount > 0) cost._Change(-1, costItemCount);
        if (specialCostItemCount > 0) specialCost._Change(-1, specialCostItemCount);
        // _timeCost exists only when the XML had a time element; otherwise this call throws.
        _timeCost._Change(-1, -1, maxAutoFillCount);

    	// With silence true no event is raised; otherwise listeners receive the linked InGameItem.
    	if (!silence)
    	{
            EventManager.InGameItemChanged(inGameItem);
        }
    }

    public void _SetInGameItem(InGameItem parent)
    {
        inGameItem = parent;
    }
}
