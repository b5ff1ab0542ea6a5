/*
 * Holds a store purchase as five strings and turns it into and out of a "Purchase" XML element
 * with one child element per field, using the same element names both ways, so CreateNode's output
 * reads back through the XmlNode constructor.
 */
using System.Xml;

/// <summary>
/// A store purchase waiting for the server to validate it; kept in the user data until then.
/// </summary>
public class DLPurchase
{
	public string unibillId;
	public string receipt;
	public string transactionId;
	public string localizedPriceString;
	public string currencyCode;

	public DLPurchase(string unibillId, string receipt, string transactionId, string localizedPriceString, string currencyCode)
	{
		this.unibillId = unibillId;
		this.receipt = receipt;
		this.transactionId = transactionId;
		this.localizedPriceString = localizedPriceString;
		this.currencyCode = currencyCode;
	}

	/// <summary>
	/// Reads the child elements by name in any order. Unknown names are skipped, a missing element
	/// leaves its field null, and a repeated name keeps the last value.
	/// </summary>
	public DLPurchase(XmlNode node)
	{
		foreach (XmlNode child in node.ChildNodes)
		{
			switch (child.Name)
			{
				case ("UnibillId"): unibillId = child.InnerText; break;
				case ("Receipt"): receipt = child.InnerText; break;
				case ("TransactionId"): transactionId = child.InnerText; break;
				case ("Price"): localizedPriceString = child.InnerText; break;
				case ("Currency"): currencyCode = child.InnerText; break;
			}
		}
	}

	public XmlNode CreateNode(XmlDocument doc)
	{
		XmlNode node = doc.CreateNode(XmlNodeType.Element, "Purchase", string.Empty);
		AppendValue(doc, node, "UnibillId", unibillId);
		AppendValue(doc, node, "Receipt", receipt);
		AppendValue(doc, node, "TransactionId", transactionId);
		AppendValue(doc, node, "Price", localizedPriceString);
		AppendValue(doc, node, "Currency", currencyCode);
		return node;
	}

	private static void AppendValue(XmlDocument doc, XmlNode parent, string name, string value)
	{
		XmlNode child = doc.CreateNode(XmlNodeType.Element, name, string.Empty);
		// A null field is written as an empty element, so after a round trip it comes back as ""
		// rather than null.
		child.InnerText = value ?? string.Empty;
		parent.AppendChild(child);
	}
}
