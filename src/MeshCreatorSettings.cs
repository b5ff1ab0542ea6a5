using System;
using System.Xml;
using System.Globalization;

/// <summary>
/// Profile of the board's extruded edge, from the front face back: the top face is inset by
/// upperInset + cornerBevel, a bevel of bevelHeight comes out to the upperInset line, a slope of
/// upperHeight runs out to the outline and a straight wall of baseHeight closes it. Cut edges are a
/// straight wall over the whole height. A negative value is "not given"; Merge fills it in.
/// </summary>
[Serializable]
public class MeshCreatorSettings
{
	public float upperHeight = 0.1f;
	public float bevelHeight = 0.05f;
	public float baseHeight = 0.2f;
	public float upperInset = 0f;
	public float cornerBevel = 0.05f;

	public MeshCreatorSettings()
	{
	}

	/// <summary>
	/// Tags: upperHeight, bevelHeight, baseHeight, upperInset, cornerBevel. Missing tags stay
	/// negative, so Merge takes them from the set's settings.
	/// </summary>
	public MeshCreatorSettings(XmlNodeList xmlNodes)
	{
		upperHeight = bevelHeight = baseHeight = upperInset = cornerBevel = -1f;

		foreach (XmlNode xmlNode in xmlNodes)
		{
			float value = float.Parse(xmlNode.InnerText, CultureInfo.InvariantCulture);
			switch (xmlNode.Name)
			{
				case "upperHeight": upperHeight = value; break;
				case "bevelHeight": bevelHeight = value; break;
				case "baseHeight": baseHeight = value; break;
				case "upperInset": upperInset = value; break;
				case "cornerBevel": cornerBevel = value; break;
			}
		}
	}

	public MeshCreatorSettings(MeshCreatorSettings settings)
	{
		upperHeight = settings.upperHeight;
		bevelHeight = settings.bevelHeight;
		baseHeight = settings.baseHeight;
		upperInset = settings.upperInset;
		cornerBevel = settings.cornerBevel;
	}

	/// <summary>
	/// Takes every value not given here from settings.
	/// </summary>
	public void Merge(MeshCreatorSettings settings)
	{
		if (upperHeight < 0) upperHeight = settings.upperHeight;
		if (bevelHeight < 0) bevelHeight = settings.bevelHeight;
		if (baseHeight < 0) baseHeight = settings.baseHeight;
		if (upperInset < 0) upperInset = settings.upperInset;
		if (cornerBevel < 0) cornerBevel = settings.cornerBevel;
	}
}
