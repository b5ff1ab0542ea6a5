using UnityEngine;

/// <summary>
/// Brings clouds over the board in a level with clouds: a group ("Clouds") drifts across after a
/// random wait of play, and after it has left (on its own, or blown away by the dragon breath) the next one
/// comes after another wait. At the end of a level the clouds slow down, or blow away when
/// removeAtEndOfLevel is set. Speeds, scales, alphas and waits are the shipped cloud settings.
/// </summary>
public class CloudController : MonoBehaviour
{
	private Cloud.CloudSettings settings;

	private GameController gameController;
	private BoundaryShape boundaryShape;
	private Clouds _clouds;
	private float appearTime;
	private bool isStopped;

	public Clouds clouds { get { return _clouds; } }

	public void Init(GameController controller, BoundaryShape shape)
	{
		gameController = controller;
		boundaryShape = shape;
		settings = DataManager.Instance.cloudSettings;
		appearTime = Random.Range(settings.minAppearTime, settings.maxAppearTime);
	}

	/// <summary>
	/// Removes the clouds and starts waiting for the first group again.
	/// </summary>
	public void Restart()
	{
		RemoveClouds();
		isStopped = false;
		appearTime = Random.Range(settings.minAppearTime, settings.maxAppearTime);
	}

	void Update()
	{
		// The wait counts only while the level is played, not while it is still starting.
		if (_clouds != null || isStopped || gameController == null || gameController.status != GameStatus.Playing)
		{
			return;
		}

		appearTime -= Time.deltaTime;
		if (appearTime <= 0f)
		{
			CreateClouds();
		}
	}

	private void CreateClouds()
	{
		GameObject obj = Instantiate(gameController.assetManager.GetGameObject("Clouds"));
		obj.transform.parent = transform;

		_clouds = obj.GetComponent<Clouds>();
		_clouds.Init(this, gameController, boundaryShape, settings, Random.Range(0, 2) == 0 ? iSlash.Direction.Normal : iSlash.Direction.Reverse);
	}

	private void RemoveClouds()
	{
		if (_clouds != null)
		{
			_clouds.Remove();
			_clouds = null;
		}
	}

	/// <summary>
	/// The group has left the screen; the next one comes later after a wind.
	/// </summary>
	public void OnCloudsDidExit(bool blownAway)
	{
		RemoveClouds();
		appearTime = blownAway ? Random.Range(settings.minAfterWindAppearTime, settings.maxAfterWindAppearTime) : Random.Range(settings.minReappearTime, settings.maxReappearTime);
	}

	private void OnLevelEnd()
	{
		isStopped = true;

		if (_clouds != null)
		{
			if (settings.removeAtEndOfLevel)
			{
				_clouds.Dissipate(_clouds.GetDissipateDirection());
			}
			else
			{
				_clouds.SetSpeedFactor(settings.slowDownSpeed);
			}
		}
	}

	private void OnGameReset()
	{
		isStopped = false;

		if (_clouds != null)
		{
			_clouds.SetSpeedFactor(1f);
		}
	}

	void OnEnable()
	{
		EventManager.OnGameOver += OnLevelEnd;
		EventManager.OnLevelComplete += OnLevelEnd;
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
		EventManager.OnGameOver -= OnLevelEnd;
		EventManager.OnLevelComplete -= OnLevelEnd;
		EventManager.OnGameReset -= OnGameReset;
	}
}
