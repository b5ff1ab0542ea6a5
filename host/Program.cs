// The start: plays the engine's part. It makes the game data (the editor step), builds the first
// scene, loads the main menu and runs frames, then reads typed commands, one a line:
//   frames N | tap NAME [N] | swipe X1 Y1 X2 Y2 | tilt X Y Z | back | pause | resume | print | quit
//   editor N: the editor's part: opens the level editor on level N of the raw level data, draws it
//   (OnDrawGizmosSelected) and tells the lines drawn and the triangles of the level shape's mesh
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		Application.persistentDataPath = Path.GetFullPath(args.Length > 0 ? args[0] : "save");
		Directory.CreateDirectory(Application.persistentDataPath);
		GameDataBuilder.Build();
		Scenes.RegisterAll();
		Scenes.First();
		SceneManager.LoadMainMenu();
		EngineHost.Run(60);
		Console.WriteLine("> ready (frames N, tap NAME [N], swipe X1 Y1 X2 Y2, tilt X Y Z, back, pause, resume, print, editor N, quit)");

		string line;
		while ((line = Console.ReadLine()) != null) {
			string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0 || w[0].StartsWith("#")) continue;
			string arg = line.Trim().Substring(w[0].Length).Trim();
			switch (w[0]) {
			case "frames": EngineHost.Run(int.Parse(arg)); break;
			case "tap": Tap(arg); break;
			case "swipe": Swipe(new Vector2(float.Parse(w[1]), float.Parse(w[2])), new Vector2(float.Parse(w[3]), float.Parse(w[4]))); break;
			case "tilt": EngineHost.SetAcceleration(new Vector3(float.Parse(w[1]), float.Parse(w[2]), float.Parse(w[3]))); break;
			case "back": EngineHost.SetKey(KeyCode.Escape, true); EngineHost.Step(); EngineHost.SetKey(KeyCode.Escape, false); EngineHost.Step(); break;
			case "pause": EngineHost.SendApplicationPause(true); break;
			case "resume": EngineHost.SendApplicationPause(false); break;
			case "print": Print(); break;
			case "editor": Editor(int.Parse(arg)); break;
			case "quit": EngineHost.SendApplicationQuit(); return 0;
			default: Console.WriteLine("> unknown command: " + w[0]); break;
			}
			Console.WriteLine("> ok " + line.Trim());
		}
		EngineHost.SendApplicationQuit();
		return 0;
	}

	/// <summary>Touches the screen where the live object of that name shows (NAME N: the Nth of that name in
	/// print's order), through the camera that sees it; a point off the screen can't be touched.</summary>
	public static bool Tap(string name)
	{
		GameObject g = EngineHost.AllObjects().LastOrDefault(o => o.name == name && o.activeInHierarchy);
		int sp = name.LastIndexOf(' '), n;
		if (g == null && sp > 0 && int.TryParse(name.Substring(sp + 1), out n))
			g = EngineHost.Roots().SelectMany(r => r.GetComponentsInChildren<Transform>()).Select(t => t.gameObject).Where(o => o.name == name.Substring(0, sp)).ElementAtOrDefault(n - 1);
		Vector2 p = Vector2.zero;
		if (g == null || !ScreenPoint(g, out p)) { Console.WriteLine(g == null ? "> no live object named " + name : "> " + name + " is off the screen (" + p + ")"); return false; }
		GameObject top = EasyTouch.Pick(p);
		if (top != g) Console.WriteLine("> " + name + " at " + p + " is under " + (top != null ? top.name : "nothing"));
		EngineHost.Touch(0, p, TouchPhase.Began);
		EngineHost.Step();
		EngineHost.Touch(0, p, TouchPhase.Ended);
		EngineHost.Step();
		return true;
	}

	public static bool ScreenPoint(GameObject g, out Vector2 p)
	{
		Vector3 world = g.transform.position;
		var c = g.GetComponent<Collider>();
		var c2 = g.GetComponent<Collider2D>();
		if (c != null) world = c.bounds.center; else if (c2 != null) world = c2.bounds.center;
		Camera cam = Camera.allCameras.OrderByDescending(x => x.depth).FirstOrDefault(x => (x.cullingMask & (1 << g.layer)) != 0);
		p = Vector2.zero;
		if (cam == null) return false;
		p = cam.WorldToScreenPoint(world);
		return p.x >= 0f && p.x <= Screen.width && p.y >= 0f && p.y <= Screen.height;
	}

	/// <summary>A finger down at a, moved to b over ten frames, lifted.</summary>
	public static void Swipe(Vector2 a, Vector2 b)
	{
		const int steps = 10;
		EngineHost.Touch(0, a, TouchPhase.Began);
		EngineHost.Step();
		for (int i = 1; i <= steps; i++) {
			EngineHost.Touch(0, Vector2.Lerp(a, b, i / (float)steps), TouchPhase.Moved);
			EngineHost.Step();
		}
		EngineHost.Touch(0, b, TouchPhase.Ended);
		EngineHost.Step();
	}

	/// <summary>Opens the level editor on level n and draws it as the scene view does when it is selected.</summary>
	static void Editor(int n)
	{
		if (n < 1 || n > iSlash.Config.totalLevel) { Console.WriteLine("> no level " + n + " in the level data (1 to " + iSlash.Config.totalLevel + ")"); return; }
		LevelEditor editor = LevelEditorLoader.Open(n);
		Gizmos.lineCount = 0;
		editor.SendMessage("OnDrawGizmosSelected");
		Mesh mesh = editor.transform.Find("Shape").GetComponent<MeshFilter>().sharedMesh;
		Console.WriteLine("> level editor, data version " + editor.version + ", level " + n + ": " + Gizmos.lineCount + " lines drawn, shape mesh of " + mesh.triangles.Length / 3 + " triangles");
		UnityEngine.Object.DestroyImmediate(editor.gameObject);   // drawn: it leaves the scene
	}

	/// <summary>The live objects by hierarchy, with their texts and turns; inactive ones are left out.</summary>
	public static void Print()
	{
		foreach (GameObject g in EngineHost.Roots()) Print(g.transform, 0);
	}

	static void Print(Transform t, int depth)
	{
		if (!t.gameObject.activeSelf) return;
		var text = t.GetComponent<TextMeshPro>();
		Console.WriteLine(new string(' ', depth * 2) + t.name + (text != null && text.text != "" ? "  \"" + text.text + "\"" : "")
			+ (t.localRotation != Quaternion.identity ? "  turned " + t.localRotation.eulerAngles : ""));
		foreach (Transform c in t) Print(c, depth + 1);
	}
}
