using System.IO;
using System.Xml;
using UnityEngine;
using iSlash;

/// <summary>
/// Editor step: makes the game data the game ships. Reads the raw XML files from Config.rawDataPath
/// (relative to the project folder, the parent of Application.dataPath), checks that each parses and
/// that the game settings' segments are well formed, and writes each one encrypted with the data
/// write key to Resources/Data/&lt;name&gt;.bytes, where DataManager loads it as a TextAsset.
/// </summary>
public static class GameDataBuilder
{
	public static readonly string[] dataFilenames = { Config.levelDataFilename, Config.gameSettingsFilename };

	public static void Build()
	{
		string outputFolder = Path.Combine(Application.dataPath, "Resources", "Data");
		Directory.CreateDirectory(outputFolder);

		foreach (string filename in dataFilenames)
		{
			string xmlText = ReadRawData(filename);

			// A file that does not parse throws here, so broken data is never shipped.
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(xmlText);

			if (filename == Config.gameSettingsFilename && !Segmentation.VerifySegmentation(doc))
			{
				throw new XmlException("Malformed Segment in " + filename);
			}

			File.WriteAllBytes(Path.Combine(outputFolder, filename + ".bytes"), Crypto.Encrypt(xmlText, UserDData.GP21()));
			Debug.Log("Game data built: " + filename);
		}
	}

	/// <summary>The raw XML text of a data file at Config.rawDataPath.</summary>
	public static string ReadRawData(string filename)
	{
		string projectPath = Path.GetFullPath(Path.Combine(Application.dataPath, ".."));
		return File.ReadAllText(Path.Combine(projectPath, Config.rawDataPath, filename + ".xml"));
	}
}
