/*
 * Messages button with a red number badge that shows only while SetBadge receives a count above
 * zero.
 */
using UnityEngine;

public class MessagesButton : Button
{
	public NumberBadge badge;

	protected override void Awake ()
	{
		base.Awake ();
		badge.color = Color.red;
		badge.gameObject.SetActive (false);
	}

	public void SetBadge (int number)
	{
		badge.gameObject.SetActive (number > 0);
		badge.number = number;
	}
}
