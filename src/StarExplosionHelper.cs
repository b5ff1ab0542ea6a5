/*
 * Destroys on request either the linked star or this explosion object itself.
 */
using UnityEngine;

public class StarExplosionHelper : MonoBehaviour
{
	/// <summary>
	/// Not serialized, so it must be assigned in code before DestroyStar runs.
	/// </summary>
	[System.NonSerialized] public Star star;

	public void DestroyStar()
	{
		Object.Destroy(star.gameObject);
	}

	public void AnimationDidFinish()
	{
		Object.Destroy(gameObject);
	}
}
