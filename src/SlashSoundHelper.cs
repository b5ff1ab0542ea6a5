using UnityEngine;

/// <summary>
/// Plays the blade sounds from the touch and slice events: a swoosh when the finger moves fast
/// (again after it has slowed down; another one across the board), and the cut sound, louder for a
/// longer cut. Speeds are in screen heights a second, on real time.
/// </summary>
public class SlashSoundHelper
{
	private const float SWOOSH_MIN_SPEED = 2f;
	private const float SWOOSH_REARM_SPEED = 0.5f;

	private GameSoundManager soundManager;

	private Vector2 lastPosition;
	private float lastTime;
	private bool swooshPlayed;
	private bool isInsideShape;

	public SlashSoundHelper(GameSoundManager manager)
	{
		soundManager = manager;
	}

	public void OnTouchStart(Vector2 position)
	{
		lastPosition = position;
		lastTime = Time.realtimeSinceStartup;
		swooshPlayed = false;
	}

	public void OnTouchMove(Vector2 position)
	{
		float now = Time.realtimeSinceStartup;
		float delta = now - lastTime;

		if (delta > 0)
		{
			float speed = Vector2.Distance(position, lastPosition) / Screen.height / delta;

			if (!swooshPlayed && speed >= SWOOSH_MIN_SPEED)
			{
				swooshPlayed = true;
				soundManager.Play(isInsideShape ? "Slash Shape" : "Slash");
			}
			else if (swooshPlayed && speed < SWOOSH_REARM_SPEED)
			{
				swooshPlayed = false;
			}
		}

		lastPosition = position;
		lastTime = now;
	}

	public void OnTouchEnd(Vector2 position)
	{
		swooshPlayed = false;
		isInsideShape = false;
	}

	public void OnShapeIntersectionStart()
	{
		isInsideShape = true;
	}

	public void OnShapeIntersectionEnd()
	{
		isInsideShape = false;
	}

	/// <summary>
	/// length is the cut's length on the board.
	/// </summary>
	public void OnShapeSliced(float length)
	{
		soundManager.Play("Shape Slice", Mathf.Clamp(0.5f + length * 0.1f, 0.5f, 1f));
	}

	/// <summary>
	/// A stroke that hit something gets no swoosh until the finger slows down.
	/// </summary>
	public void OnSlashInteruppted()
	{
		swooshPlayed = true;
	}
}
