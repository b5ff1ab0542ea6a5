/*
 * Resolves Segment elements in an XML document. Each Segment that has a type attribute is replaced
 * by the single child of the branch that the segment map selects, or of its Default branch.
 * SegmentDocument keeps the map in static state during one call, records old and new node pairs
 * while walking, and swaps them only after the walk so the tree is not changed during enumeration.
 * VerifySegmentation checks the same shape beforehand.
 */
using System.Collections.Generic;
using System.Xml;

public static class Segmentation
{
	static readonly string defaultSegment = "Default";
	static Dictionary<string, string> segments = null;
	static List<XmlNode> olds = new List<XmlNode>(5);
	static List<XmlNode> news = new List<XmlNode>(5);

	public static bool VerifySegmentation(XmlDocument doc)
	{
		return VerifyNodeSegmentation(doc);
	}

	public static bool VerifyNodeSegmentation(XmlNode node)
	{
		bool valid = true;

		if (node.Name == "Segment")
		{
			XmlAttributeCollection attributes = node.Attributes;
			XmlAttribute type = attributes["type"];
			if (type != null)
			{
				XmlNode defaultNode = node[defaultSegment];
				if (defaultNode == null)
					return false;

				foreach (XmlNode child in node.ChildNodes)
				{
					// Each branch must wrap exactly one node, because HandleNode keeps only the
					// branch's FirstChild.
					if (child.ChildNodes.Count != 1)
						return false;
				}
			}
			else return false;
		}

		foreach (XmlNode child in node.ChildNodes)
		{
			if (!VerifyNodeSegmentation(child))
				valid = false;
		}

		return valid;
	}

	public static void SegmentDocument(XmlDocument doc, Dictionary<string, string> segmentData)
	{
		segments = segmentData;
		HandleNode(doc);

		int count = olds.Count;
		for (int i = 0; i < count; i++)
		{
			olds[i].ParentNode.ReplaceChild(news[i], olds[i]);
		}
		olds.Clear();
		news.Clear();
		segments = null;
	}

	static void HandleNode(XmlNode node)
	{
		if (node.Name == "Segment")
		{
			XmlAttributeCollection attributes = node.Attributes;
			XmlAttribute type = attributes["type"];

			if (type != null)
			{
				string newSegment = type.InnerText;
				// For example, with type "Region" and map {Region: "EU"}, the EU child is used,
				// and a missing key or missing EU child falls back to Default.
				string lookFor = segments.ContainsKey(newSegment) ? segments[newSegment] : defaultSegment;

				XmlNode targetNode = node[lookFor];
				if (targetNode == null)
				{
					targetNode = node[defaultSegment];
				}

				if (targetNode != null)
				{
					targetNode = targetNode.FirstChild;
					olds.Add(node);
					news.Add(targetNode);
					// Recursion continues into the chosen child so that nested Segments inside it
					// are also resolved, while the unchosen branches are never visited.
					HandleNode(targetNode);
					return;
				}
			}
		}

		foreach (XmlNode child in node.ChildNodes)
		{
			HandleNode(child);
		}
	}
}
