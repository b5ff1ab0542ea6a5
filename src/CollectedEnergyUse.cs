using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// A collected energy (one sent by a friend) being spent: it pops up at the start point and flies
/// into the end point (the energy icon), then goes. The receiver is told by name when it starts
/// and when it arrives. Runs on real time.
/// </summary>
public class CollectedEnergyUse : MonoBehaviour
{
	public float appearTime = 0.25f;

	private GameObject receiver;
	private string endMessage;

	public void Init(Vector3 startPosition, Vector3 endPosition, float time, int order = 0, GameObject receiverObject = null, string startMessage = null, string endMessageName = null)
	{
		receiver = receiverObject;
		endMessage = endMessageName;

		if (order != 0)
		{
			foreach (Renderer r in GetComponentsInChildren<Renderer>())
			{
				r.sortingOrder = order;
			}
		}

		transform.position = startPosition;
		Vector3 scale = transform.localScale;
		transform.localScale = Vector3.zero;

		if (receiver != null && !string.IsNullOrEmpty(startMessage))
		{
			receiver.SendMessage(startMessage, SendMessageOptions.DontRequireReceiver);
		}

		HOTween.To(transform, appearTime, new TweenParms().Prop("localScale", scale).Ease(EaseType.EaseOutBack).UpdateType(UpdateType.TimeScaleIndependentUpdate));
		HOTween.To(transform, time, new TweenParms().Prop("position", endPosition).Delay(appearTime).Ease(EaseType.EaseInBack).UpdateType(UpdateType.TimeScaleIndependentUpdate).OnComplete(OnMoveDidFinish));
	}

	private void OnMoveDidFinish()
	{
		if (receiver != null && !string.IsNullOrEmpty(endMessage))
		{
			receiver.SendMessage(endMessage, SendMessageOptions.DontRequireReceiver);
		}

		Destroy(gameObject);
	}
}
