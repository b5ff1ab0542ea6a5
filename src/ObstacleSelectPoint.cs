using UnityEngine;

/// <summary>
/// A marker on an obstacle the thunderbolt can remove. A tap on it sends the message (with this
/// point) to the receiver; it grows while its obstacle is selected.
/// </summary>
public class ObstacleSelectPoint : MonoBehaviour
{
	private const float SELECTED_SCALE = 1.25f;

	private BaseObstacle _obstacle;
	private GameObject receiver;
	private string message;
	private float appearTime;
	private Vector3 scale;

	public BaseObstacle obstacle { get { return _obstacle; } }

	/// <summary>
	/// The point shows up after delay seconds.
	/// </summary>
	public void Init(BaseObstacle anObstacle, GameObject aReceiver, float delay, string aMessage)
	{
		_obstacle = anObstacle;
		receiver = aReceiver;
		message = aMessage;
		appearTime = delay;
		scale = transform.localScale;
		transform.localScale = delay > 0 ? Vector3.zero : scale;
	}

	public void Selected()
	{
		transform.localScale = scale * SELECTED_SCALE;
	}

	public void Deselected()
	{
		transform.localScale = scale;
	}

	public void Dissapear()
	{
		Destroy(gameObject);
	}

	void Update()
	{
		if (appearTime > 0)
		{
			appearTime -= Time.deltaTime;
			if (appearTime <= 0)
			{
				transform.localScale = scale;
			}
		}
	}

	void OnEnable()
	{
		EasyTouch.On_TouchStart += OnTouchStart;
	}

	void OnDisable()
	{
		EasyTouch.On_TouchStart -= OnTouchStart;
	}

	private void OnTouchStart(Gesture gesture)
	{
		if (appearTime <= 0 && receiver != null && gesture.GetCurrentPickedObject() == gameObject)
		{
			receiver.SendMessage(message, this);
		}
	}
}
