// Stands in for iTween (global namespace), plainly: the camera fade is a GameObject holding a
// GUITexture holding a one-pixel texture of the fade colour, whose colour alpha is faded (by a HOTween
// tween, "ignoretimescale" choosing unscaled time); nothing is drawn. DrawPath/DrawLine (editor
// gizmos) draw nothing.
using System.Collections;
using Holoville.HOTween;
using UnityEngine;

public class iTween
{
	private static GameObject cameraFade;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
		return table;
	}

	/// <summary>A one-pixel texture of the colour, for the fade overlay.</summary>
	public static Texture2D CameraTexture(Color color)
	{
		Texture2D texture = new Texture2D(1, 1);
		texture.SetPixel(0, 0, color);
		texture.Apply();
		return texture;
	}

	/// <summary>Creates the fade overlay once (transparent), or gives the one there is.</summary>
	public static GameObject CameraFadeAdd(Texture2D texture)
	{
		if (cameraFade == null)
		{
			cameraFade = new GameObject("iTween Camera Fade");
			cameraFade.AddComponent<GUITexture>().color = new Color(0f, 0f, 0f, 0f);
		}
		cameraFade.GetComponent<GUITexture>().texture = texture;
		return cameraFade;
	}

	public static void CameraFadeSwap(Texture2D texture)
	{
		if (cameraFade != null) cameraFade.GetComponent<GUITexture>().texture = texture;
	}

	/// <summary>Fades the overlay's alpha to "amount" over "time".</summary>
	public static void CameraFadeTo(Hashtable args) { CameraFade(args, false); }

	/// <summary>Sets the overlay's alpha to "amount" and fades it back over "time".</summary>
	public static void CameraFadeFrom(Hashtable args) { CameraFade(args, true); }

	private static void CameraFade(Hashtable args, bool from)
	{
		if (cameraFade == null) return;
		GUITexture gui = cameraFade.GetComponent<GUITexture>();
		Color color = gui.color;
		color.a = System.Convert.ToSingle(args["amount"]);
		float time = args.ContainsKey("time") ? System.Convert.ToSingle(args["time"]) : 1f;
		bool unscaled = args.ContainsKey("ignoretimescale") && (bool)args["ignoretimescale"];
		TweenParms parms = new TweenParms().Prop("color", color).Ease(EaseType.Linear)
			.UpdateType(unscaled ? UpdateType.TimeScaleIndependentUpdate : UpdateType.Update);
		if (from) HOTween.From(gui, time, parms);
		else HOTween.To(gui, time, parms);
	}

	public static void DrawPath(Vector3[] path, Color color) { }

	public static void DrawLine(Vector3[] line, Color color) { }
}
