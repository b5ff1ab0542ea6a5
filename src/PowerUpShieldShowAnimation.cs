/*
 * Extends the base show animation by also firing the Animator trigger "Short" or "Normal" to match
 * the requested length.
 */
using UnityEngine;

public class PowerUpShieldShowAnimation : PowerUpShowAnimation
{
		[Header("Linked Objects")]
		public Animator animator;

		protected override void PlayAnimation (bool shortAnimation)
		{
				base.PlayAnimation(shortAnimation);
				animator.SetTrigger(shortAnimation ? "Short" : "Normal");
		}
}
