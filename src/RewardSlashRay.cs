/*
 * Stretches an object between two points: it sits at their midpoint at depth z, is rotated to the
 * segment's angle, and its scale grows with the distance, bounded by minScale and, if set, by
 * maxScale. When the slash animation finishes, it deactivates its game object.
 */
using System;
using UnityEngine;
using iSlash;

public class RewardSlashRay : MonoBehaviour {

	protected float angle;
	
	[NonSerialized]
	public float z = 0;
	protected Vector2 scale = Vector2.one;
	
	public Vector2 minScale = new Vector2(0.5f, 0.5f);
	/// <summary>
	/// A value of 0 or less on an axis means that axis has no upper bound.
	/// </summary>
	public Vector2 maxScale = new Vector2(0, 0);
	public Vector2 scaleFacor = new Vector2(0.25f, 0.25f);
	
	public virtual void Init (Vector2 point1, Vector2 point2) {
		
		float distance = Vector2.Distance(point1, point2);
		
		angle = GetAngle(point1, point2);
		
		// With the default factor of 0.25, a distance of 4 gives 1.0, while a distance of 1 gives
		// 0.25 and is raised to the minimum of 0.5.
		scale.x = Mathf.Max(minScale.x, distance * scaleFacor.x);
		scale.y = Mathf.Max(minScale.y, distance * scaleFacor.y);
		
		if (maxScale.x > 0) scale.x = Mathf.Min(scale.x, maxScale.x);
		if (maxScale.y > 0) scale.y = Mathf.Min(scale.y, maxScale.y);
		
		transform.localPosition = GetPosition(point1, point2);
		transform.eulerAngles = new Vector3(0, 0, angle);
		transform.localScale = new Vector3(scale.x, scale.y, 1);
	}
	
	protected Vector3 GetPosition(Vector2 point1, Vector2 point2) {
		return new Vector3((point1.x + point2.x) * 0.5f, (point1.y + point2.y) * 0.5f, z);
	}
	
	protected static float GetAngle (Vector2 point1, Vector2 point2) {
		// Measures the direction from point2 to point1 against the positive x-axis.
		return iSlash.Math.Angle2D(1, 0, point1.x-point2.x, point1.y-point2.y);
	}
	
	void Discard () {
		gameObject.SetActive(false);
	}
	
	public virtual void OnSlashAnimDidFinish () {
		Discard();
	}
}
