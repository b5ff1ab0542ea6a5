using UnityEngine;
using iSlash;

/// <summary>
/// A removed piece coming back (time boss): it slides from the given offset into its place on the
/// board, then tells the board by message and goes away.
/// </summary>
public class RegeneratedShape : DynamicShape
{
	private const float ANIMATION_TIME = 0.5f;

	private GameObject receiver;
	private string doneMessage;
	private Vector3 startOffset;
	private float time = -1;

	public void Init(ShapePoint[] points, BoundaryShape boundaryShape, MeshCreatorSettings settings, MeshCreator meshCreator)
	{
		receiver = boundaryShape.gameObject;
		gameObject.layer = boundaryShape.gameObject.layer;
		transform.parent = boundaryShape.transform;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;

		Init(points, boundaryShape.shape.GetComponent<MeshRenderer>().materials, settings, meshCreator);
	}

	public void StartAnimation(Vector2 move, string doneMsg)
	{
		doneMessage = doneMsg;
		startOffset = new Vector3(move.x, move.y, 0);
		transform.localPosition = startOffset;
		time = 0;
	}

	protected override void Update()
	{
		if (time < 0)
		{
			return;
		}

		time += Time.deltaTime;
		float ratio = Mathf.Clamp01(time / ANIMATION_TIME);
		transform.localPosition = startOffset * (1 - ratio);

		if (ratio >= 1)
		{
			time = -1;
			receiver.SendMessage(doneMessage);
			Destroy(gameObject);
		}
	}
}
