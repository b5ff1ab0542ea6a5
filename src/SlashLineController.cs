using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// Draws the lines along a slash on the board: the red warning line of a slash that would leave
/// stars on both sides, and the bright ray of a slash that cut. Each fades out and is destroyed.
/// </summary>
public class SlashLineController : MonoBehaviour
{
	public Material lineMaterial;

	public Color warningColor = Color.red;
	public float warningWidth = 0.06f;
	public float warningTime = 0.75f;

	public Color normalRayColor = Color.white;
	public Color powerSlashRayColor = new Color(1f, 0.55f, 0.1f);
	public Color bossMidRayColor = new Color(0.4f, 0.8f, 1f);
	public Color bossHiRayColor = new Color(0.8f, 0.4f, 1f);
	public float rayWidth = 0.1f;
	public float rayTime = 0.35f;

	private SlashType slashType;
	private float z;
	private Transform container;

	/// <summary>
	/// Lines are drawn in container (the board's space) at depth z.
	/// </summary>
	public void Init(SlashType type, float lineZ, Transform lineContainer)
	{
		slashType = type;
		z = lineZ;
		container = lineContainer;
	}

	public void ShowWarningLine(Vector2 point1, Vector2 point2)
	{
		CreateLine("Warning Line", point1, point2, warningColor, warningWidth, warningTime);
	}

	public void ShowSlashRay(SlashType type, Vector2 point1, Vector2 point2)
	{
		slashType = type;

		Color color = normalRayColor;
		switch (type)
		{
			case SlashType.PowerSlash: color = powerSlashRayColor; break;
			case SlashType.BossMid: color = bossMidRayColor; break;
			case SlashType.BossHi: color = bossHiRayColor; break;
		}

		CreateLine("Slash Ray", point1, point2, color, rayWidth, rayTime);
	}

	private void CreateLine(string name, Vector2 point1, Vector2 point2, Color color, float width, float time)
	{
		GameObject obj = new GameObject(name);
		obj.layer = container.gameObject.layer;

		Transform lineTransform = obj.transform;
		lineTransform.parent = container;
		lineTransform.localPosition = Vector3.zero;
		lineTransform.localRotation = Quaternion.identity;
		lineTransform.localScale = Vector3.one;

		LineRenderer line = obj.AddComponent<LineRenderer>();
		line.useWorldSpace = false;
		if (lineMaterial != null)
		{
			line.sharedMaterial = lineMaterial;
		}
		line.positionCount = 2;
		line.SetPosition(0, new Vector3(point1.x, point1.y, z));
		line.SetPosition(1, new Vector3(point2.x, point2.y, z));
		line.startWidth = line.endWidth = width;
		line.startColor = line.endColor = color;

		color.a = 0f;
		HOTween.To(line, time, new TweenParms().Prop("startColor", color).Prop("endColor", color).OnComplete(OnLineDidFade, obj));
	}

	private void OnLineDidFade(TweenEvent e)
	{
		Destroy((GameObject)e.parms[0]);
	}
}
