/*
 * Segmentation.SegmentDocument rewrites settings XML for one player. Each Segment element names a
 * player attribute in its type attribute. It is replaced by the child matching the player's value
 * for that attribute, or by Default when the value is unknown or absent.
 */
using System.Collections.Generic;
using System.Xml;
using Xunit;

public class SegmentationTests
{
	const string Settings =
		"<settings><basicSettings><Segment type=\"spender\"><Default><energyUnit>5</energyUnit></Default>" +
		"<whale><energyUnit>10</energyUnit></whale></Segment></basicSettings></settings>";

	static XmlDocument Segmented(Dictionary<string, string> player)
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(Settings);
		Segmentation.SegmentDocument(doc, player);
		return doc;
	}

	[Fact]
	public void PlayersSegmentReplacesTheSegmentElement()
	{
		XmlDocument doc = Segmented(new Dictionary<string, string> { { "spender", "whale" } });
		Assert.Equal("10", doc.GetElementsByTagName("energyUnit")[0].InnerText);
		Assert.Empty(doc.GetElementsByTagName("Segment"));
	}

	[Fact]
	public void UnknownOrMissingSegmentFallsBackToDefault()
	{
		// "minnow" has no child element, and an empty player has no spender value, so both get
		// Default's 5.
		Assert.Equal("5", Segmented(new Dictionary<string, string> { { "spender", "minnow" } }).GetElementsByTagName("energyUnit")[0].InnerText);
		Assert.Equal("5", Segmented(new Dictionary<string, string>()).GetElementsByTagName("energyUnit")[0].InnerText);
	}
}
