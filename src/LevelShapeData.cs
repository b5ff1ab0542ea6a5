using System.Collections.Generic;
using System.Xml;
using iSlash;

/// <summary>
/// A level's shape, read from the children of its &lt;shape&gt; record:
/// &lt;pId&gt; shape preset (-1 or missing = the set's preset), &lt;mesh&gt; mesh settings
/// (missing = the set's), &lt;pt&gt; outline corners in order (&lt;p&gt;x,y&lt;/p&gt;, &lt;t&gt;
/// ShapePointType number, default Normal, and for an iron edge an optional fire &lt;set&gt;),
/// &lt;dcl&gt; decals and &lt;brd&gt; the border. ironEdgeSettings holds one entry per non-Normal
/// corner, in outline order.
/// </summary>
[System.Serializable]
public class LevelShapeData
{
	public int presetId = -1;
	public MeshCreatorSettings meshSettings;
	public List<LevelShapePointData> points = new List<LevelShapePointData>();
	public List<LevelObstacleSettings> ironEdgeSettings = new List<LevelObstacleSettings>();
	public List<LevelDecalData> decals = new List<LevelDecalData>();
	public LevelBorderData border;

	public LevelShapeData(XmlNodeList xmlNodes)
	{
		foreach (XmlNode node in xmlNodes)
		{
			switch (node.Name)
			{
			case "pId":		presetId = int.Parse(node.InnerText); break;
			case "mesh":	meshSettings = new MeshCreatorSettings(node.ChildNodes); break;
			case "pt":		AddPoint(node.ChildNodes); break;
			case "dcl":		decals.Add(new LevelDecalData(node.ChildNodes)); break;
			case "brd":		border = new LevelBorderData(node.ChildNodes); break;
			}
		}
	}

	/// <summary>
	/// The preset's look (materials, texture, colours), looked up when first needed.
	/// </summary>
	public ShapeSettingsData settings
	{
		get { return DataManager.Instance.GetShapePreset(presetId); }
	}

	private void AddPoint(XmlNodeList xmlNodes)
	{
		UnityEngine.Vector2 point = UnityEngine.Vector2.zero;
		ShapePointType type = ShapePointType.Normal;
		LevelObstacleSettings edgeSettings = null;

		foreach (XmlNode node in xmlNodes)
		{
			switch (node.Name)
			{
			case "p":	point = Ixtefen.Utils.ParseVector2(node.InnerText); break;
			case "t":	type = (ShapePointType) int.Parse(node.InnerText); break;
			case "set":	edgeSettings = new LevelObstacleSettings(node.ChildNodes); break;
			}
		}

		points.Add(new LevelShapePointData(point, type));
		if (type != ShapePointType.Normal)
		{
			ironEdgeSettings.Add(edgeSettings ?? new LevelObstacleSettings());
		}
	}
}
