using UnityEngine;

/// <summary>
/// The blade's trail: it follows the finger while a stroke is drawn and fades out behind it. Its
/// colour follows the slash type.
/// </summary>
[RequireComponent(typeof(TrailRenderer))]
public class SlashTrail : MonoBehaviour
{
	public Color normalColor = Color.white;
	public Color powerSlashColor = new Color(1f, 0.55f, 0.1f);
	public Color bossMidColor = new Color(0.4f, 0.8f, 1f);
	public Color bossHiColor = new Color(0.8f, 0.4f, 1f);

	private TrailRenderer trail;
	private bool isDrawing;

	void Awake()
	{
		trail = GetComponent<TrailRenderer>();
	}

	/// <summary>
	/// Moves the blade to point (world space); the first point of a stroke starts a new trail.
	/// </summary>
	public void Draw(Vector3 point)
	{
		transform.position = point;

		if (!isDrawing)
		{
			isDrawing = true;
			trail.Clear();
		}
	}

	/// <summary>
	/// Ends the stroke; the trail drawn so far fades out.
	/// </summary>
	public void Stop()
	{
		isDrawing = false;
	}

	public void SetSlashType(SlashType type)
	{
		Color color = normalColor;

		switch (type)
		{
			case SlashType.PowerSlash: color = powerSlashColor; break;
			case SlashType.BossMid: color = bossMidColor; break;
			case SlashType.BossHi: color = bossHiColor; break;
		}

		trail.material.color = color;
	}
}
