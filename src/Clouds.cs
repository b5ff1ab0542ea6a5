using UnityEngine;
using iSlash;

/// <summary>
/// A group of clouds (its child Cloud objects, the first one the big "mother" cloud) drifting
/// across the screen between the camera and the board. It raises CloudEnterScreen when the first
/// cloud comes on screen and CloudExitScreen when the last one has left, starts the Cloud tutorial
/// the first time, and blows its clouds away on a dragon breath.
/// </summary>
public class Clouds : MonoBehaviour
{
	/// <summary>
	/// Each cloud further back (parallax) moves this much slower.
	/// </summary>
	private const float PARALLAX_SPEED_STEP = 0.2f;

	public float tutorialDelay = 1f;

	private CloudController controller;
	private GameController gameController;
	private Cloud[] clouds;
	private Direction direction;

	private int enteredCount;
	private int exitedCount;
	private bool isDissipating;
	private bool isTutorialEnabled;

	/// <summary>
	/// Sets up the clouds and starts them off screen on the side they come from (Normal: moving
	/// right, from the left).
	/// </summary>
	public void Init(CloudController cloudController, GameController game, BoundaryShape shape, Cloud.CloudSettings settings, Direction moveDirection)
	{
		controller = cloudController;
		gameController = game;
		direction = moveDirection;

		DataManager dataManager = DataManager.Instance;
		isTutorialEnabled = !dataManager.IsTutorialCompleted(TutorialType.Cloud) && dataManager.IsBoosterUnlocked(BoosterType.DragonBreath);

		clouds = GetComponentsInChildren<Cloud>(true);

		// Halfway between the camera and the board.
		Camera cam = GameController.cameraPerspective;
		float depth = shape.distanceFromCamera * 0.5f;
		Vector3 center = cam.ScreenToWorldPoint(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, depth));
		transform.position = center;

		float minX = center.x, maxX = center.x;

		for (int i = 0; i < clouds.Length; i++)
		{
			Cloud cloud = clouds[i];
			cloud.clounds = this;
			cloud.parallax = i;
			cloud.speed = settings.speed * Mathf.Max(1f - i * PARALLAX_SPEED_STEP, PARALLAX_SPEED_STEP);
			cloud.transform.localScale *= settings.cloudsBaseScale * Random.Range(settings.minCloudScale, settings.maxCloudScale);

			Renderer cloudRenderer = cloud.GetComponent<Renderer>();
			Color color = cloudRenderer.material.color;
			color.a = i == 0 ? settings.motherCloudAlpha : Random.Range(settings.minChildCloudAlpha, settings.maxChildCloudAlpha);
			cloudRenderer.material.color = color;

			Bounds bounds = cloudRenderer.bounds;
			minX = Mathf.Min(minX, bounds.min.x);
			maxX = Mathf.Max(maxX, bounds.max.x);
		}

		// The group moves wholly past the screen edge it comes from.
		Vector3 left = cam.ScreenToWorldPoint(new Vector3(0f, Screen.height * 0.5f, depth));
		Vector3 right = cam.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height * 0.5f, depth));
		Vector3 position = center;
		position.x += direction == Direction.Normal ? left.x - maxX : right.x - minX;
		transform.position = position;

		foreach (Cloud cloud in clouds)
		{
			cloud.Move(direction);
		}

		if (clouds.Length == 0)
		{
			controller.OnCloudsDidExit(false);
		}
	}

	/// <summary>
	/// The way to blow the clouds off: towards the screen edge nearer to the group.
	/// </summary>
	public Direction GetDissipateDirection()
	{
		float x = 0f;
		foreach (Cloud cloud in clouds)
		{
			x += GameController.cameraPerspective.WorldToScreenPoint(cloud.transform.position).x;
		}

		return clouds.Length > 0 && x / clouds.Length < Screen.width * 0.5f ? Direction.Reverse : Direction.Normal;
	}

	/// <summary>
	/// Blows the clouds off towards windDirection, speeding up.
	/// </summary>
	public void Dissipate(Direction windDirection)
	{
		isDissipating = true;

		foreach (Cloud cloud in clouds)
		{
			cloud.Dissipate(windDirection != direction);
		}

		direction = windDirection;
	}

	/// <summary>
	/// Destroys the group; one still on screen raises CloudExitScreen first.
	/// </summary>
	public void Remove()
	{
		if (enteredCount > 0 && exitedCount < clouds.Length)
		{
			EventManager.CloudExitScreen();
		}

		Destroy(gameObject);
	}

	public void SetSpeedFactor(float factor)
	{
		foreach (Cloud cloud in clouds)
		{
			cloud.speedFactor = factor;
		}
	}

	public void OnCloudEnterScreen(Cloud cloud)
	{
		if (++enteredCount > 1)
		{
			return;
		}

		EventManager.CloudEnterScreen();

		if (isTutorialEnabled)
		{
			Invoke("StartCloudTutorial", tutorialDelay);
		}
	}

	public void OnCloudExitScreen(Cloud cloud)
	{
		if (++exitedCount < clouds.Length)
		{
			return;
		}

		CancelInvoke("StartCloudTutorial");

		if (enteredCount > 0)
		{
			EventManager.CloudExitScreen();
		}

		controller.OnCloudsDidExit(isDissipating);
	}

	private void StartCloudTutorial()
	{
		gameController.tutorialManager.StartTutorial(TutorialType.Cloud);
	}

	private void OnDragonBreathPowerUpUsed(Direction windDirection)
	{
		if (!isTutorialEnabled)
		{
			AchievementManager.DragonBreathUsed(true);
		}

		Dissipate(windDirection);
	}

	private void OnTutorialComplete(TutorialType type)
	{
		if (type == TutorialType.Cloud)
		{
			isTutorialEnabled = false;
		}
	}

	void OnEnable()
	{
		EventManager.OnDragonBreathPowerUpUsed += OnDragonBreathPowerUpUsed;
		EventManager.OnTutorialComplete += OnTutorialComplete;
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
		EventManager.OnDragonBreathPowerUpUsed -= OnDragonBreathPowerUpUsed;
		EventManager.OnTutorialComplete -= OnTutorialComplete;
	}
}
