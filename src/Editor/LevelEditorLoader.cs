using System.Xml;
using UnityEngine;
using iSlash;

/// <summary>
/// Editor step: opens the level editor the way the editor does before the scene view draws it. Reads the
/// raw level data (Config.rawDataPath) with the game's own LevelData parser into a new LevelEditor, sets
/// its data version, selects the level (1-based) and, by index, a star and an obstacle of it (-1 for none),
/// and builds the level's outline mesh on the editor's "Shape" child (a LevelEditorShape).
/// </summary>
public static class LevelEditorLoader
{
	public static LevelEditor Open(int levelNumber, int star = -1, int obstacle = -1)
	{
		XmlDocument doc = new XmlDocument();
		doc.XmlResolver = null;
		doc.LoadXml(GameDataBuilder.ReadRawData(Config.levelDataFilename));

		LevelEditor editor = new GameObject("Level Editor").AddComponent<LevelEditor>();
		editor.version = int.Parse(doc.GetElementsByTagName("version")[0].InnerText);
		foreach (XmlNode level in doc.GetElementsByTagName("level"))
		{
			editor.levels.Add(new LevelData(level.ChildNodes));
		}
		editor.selectedLevel = levelNumber - 1;
		editor.selectedStar = star;
		editor.selectedObstacle = obstacle;

		LevelEditorShape shape = new GameObject("Shape", typeof(MeshFilter), typeof(MeshRenderer)).AddComponent<LevelEditorShape>();
		shape.transform.SetParent(editor.transform);
		shape.DrawShape(editor.levels[editor.selectedLevel].shape.points);
		return editor;
	}
}
