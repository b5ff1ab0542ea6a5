using UnityEngine;

/// <summary>
/// A button on the game board (pause, energy, boosters). It shrinks a little while pressed and
/// reports to the GameBoard it sits on: a booster button sends OnBoosterButtonDown and
/// OnBoosterButtonUp, the others On_ButtonUp, each with the button.
/// </summary>
public class GameBoardButton : Button
{
	public float pressedScale = 0.9f;

	protected GameBoard gameBoard;

	private Vector3 baseScale = Vector3.one;

	protected override void Awake()
	{
		base.Awake();

		gameBoard = GetComponentInParent<GameBoard>();
		baseScale = transform.localScale;
	}

	/// <summary>
	/// Places the button on the board (local position) at the given scale.
	/// </summary>
	public void SetPostionAndScale(Vector3 position, float scale)
	{
		transform.localPosition = position;
		baseScale = new Vector3(scale, scale, 1f);
		transform.localScale = baseScale;
	}

	protected override void OnButtonDown()
	{
		base.OnButtonDown();

		transform.localScale = baseScale * pressedScale;

		BoosterButton boosterButton = this as BoosterButton;
		if (boosterButton != null)
		{
			gameBoard.SendMessage("OnBoosterButtonDown", boosterButton);
		}
	}

	protected override void OnButtonUp(bool byTouch)
	{
		transform.localScale = baseScale;

		base.OnButtonUp(byTouch);

		if (!byTouch)
		{
			return;
		}

		BoosterButton boosterButton = this as BoosterButton;
		gameBoard.SendMessage(boosterButton != null ? "OnBoosterButtonUp" : "On_ButtonUp", this);
	}
}
