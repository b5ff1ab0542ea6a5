using System.Xml;

/// <summary>
/// A decal or border picture for the board, read from its XML block: &lt;tex&gt; is the texture file
/// name under Resources/Decals or Resources/Borders.
/// </summary>
public class DecalData
{
	public string textureFilename;

	public DecalData(XmlNodeList xmlNodes)
	{
		foreach (XmlNode xmlNode in xmlNodes)
		{
			if (xmlNode.Name == "tex")
			{
				textureFilename = xmlNode.InnerText;
			}
		}
	}
}
