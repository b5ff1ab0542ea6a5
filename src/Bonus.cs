using System;
using UnityEngine;

/// <summary>
/// A bonus thrown up from a slice. It flies on its own (thrown, then falling under gravity, on
/// game time) until the player touches it or it falls below the screen; either way it tells its
/// BonusController and goes back to the pool (inactive).
/// </summary>
[RequireComponent(typeof(SphereCollider))]
public class Bonus : MonoBehaviour
{
	/// <summary>
	/// A throw force acts as a force on a unit mass over one physics step of this length.
	/// </summary>
	private const float FORCE_TIME = 0.02f;

	public BonusType type;
	/// <summary>
	/// Rings around the bonus that ask the player to touch it (touch tutorial and reminder).
	/// </summary>
	public RingAnimation ringAnimation;
	public float gravity = 9.81f;
	/// <summary>
	/// Pixels below the screen bottom at which a falling bonus counts as missed.
	/// </summary>
	public float missMargin = 50f;

	[NonSerialized] public BonusController controller;
	[NonSerialized] public bool isActive;

	private Vector3 velocity;
	private bool isFlying;

	/// <summary>
	/// Parses a bonus name (or number); an unknown name gives None.
	/// </summary>
	public static BonusType GetType(string type)
	{
		BonusType bonusType = BonusType.None;
		try
		{
			bonusType = (BonusType)Enum.Parse(typeof(BonusType), type);
		}
		catch (Exception e)
		{
			Debug.LogWarning("Undefined Bonus Type: " + type + " - Message: " + e.Message);
		}
		return bonusType;
	}

	public void Reset()
	{
		isFlying = false;
		velocity = Vector3.zero;
		DisableRingAnimation();
	}

	public void Throw(Vector3 position, Vector3 force)
	{
		transform.localPosition = position;
		velocity = force * FORCE_TIME;
		isFlying = true;
	}

	public void BonusTouchTutorialEnabled()
	{
		PlayRingAnimation();
	}

	public void RemindBonusTouch()
	{
		PlayRingAnimation();
	}

	public void DisableRingAnimation()
	{
		if (ringAnimation != null)
		{
			ringAnimation.Disable();
		}
	}

	private void PlayRingAnimation()
	{
		if (ringAnimation != null)
		{
			ringAnimation.Play();
		}
	}

	void Update()
	{
		if (!isFlying)
		{
			return;
		}

		float delta = Time.deltaTime;
		velocity.y -= gravity * delta;
		transform.localPosition += velocity * delta;

		if (velocity.y < 0 && GameController.cameraPerspective.WorldToScreenPoint(transform.position).y < -missMargin)
		{
			isFlying = false;
			controller.OnBonusMissed(this);
			gameObject.SetActive(false);
		}
	}

	private void On_TouchStart(Gesture gesture)
	{
		if (!isFlying || !isActive || gesture.GetCurrentPickedObject() != gameObject)
		{
			return;
		}

		isFlying = false;
		controller.OnBonusTouched(this);
		gameObject.SetActive(false);
	}

	/// <summary>
	/// A bonus still in the air when the level restarts is put away without counting as missed.
	/// </summary>
	private void OnGameReset()
	{
		isFlying = false;
		gameObject.SetActive(false);
	}

	void OnEnable()
	{
		EasyTouch.On_TouchStart += On_TouchStart;
		EventManager.OnGameReset += OnGameReset;
	}

	void OnDisable()
	{
		UnregisterEvents();
	}

	void OnDestroy()
	{
		UnregisterEvents();
	}

	void UnregisterEvents()
	{
		EasyTouch.On_TouchStart -= On_TouchStart;
		EventManager.OnGameReset -= OnGameReset;
	}
}
