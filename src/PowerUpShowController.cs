/*
 * Queues and plays booster show animations. The first request plays at once; later requests wait
 * in a queue while any animation is playing. In the default mode the next queued animation starts
 * when the current one finishes appearing. With playNextAnimationWhenCurrentFinish it starts when
 * the current one has fully ended. Each arrival, and the end of all animations, is reported to
 * PowerUpController. After that, the controller destroys itself once speedLiner has no particles
 * left. A game reset destroys every playing animation and the controller itself.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class PowerUpShowController : MonoBehaviour
{
		List<PowerUpShowAnimation> playingAnims = new List<PowerUpShowAnimation>();

		List<PowerUpShowItem> animQueue;

		bool destroyWhenAllAnimsFinished;

		[System.NonSerialized]

		public PowerUpController controller;

		[System.NonSerialized]
		public bool playNextAnimationWhenCurrentFinish;

		public ParticleSystem speedLiner;

		[SerializeField]
		[Header("Animations")]
		List<PowerUpShowItem> prefabs;

		public void PlayAnimation (BoosterType type, Vector3 targetPosition, bool quick = false)
		{
				// GetAnimationPrefab returns the first prefab whose type matches, or null.
				var animation = new PowerUpShowItem(type, GetAnimationPrefab(type), targetPosition, quick);

				if (playingAnims.Count > 0) {
						if (animQueue == null) {
								animQueue = new List<PowerUpShowItem>();
						}
						animQueue.Add(animation);
				}
				else {
						// False because this item was never added to the queue.
						PlayAnimation(animation, 0, false);
				}
		}

		void PlayAnimation (PowerUpShowItem animationItem, float delay = 0, bool removeFromList = true)
		{
				var animation = Instantiate(animationItem.prefab, Vector3.zero, Quaternion.identity).GetComponent <PowerUpShowAnimation>();
				animation.boosterType = animationItem.type;
				playingAnims.Add(animation);

				if (delay > 0) {
						StartCoroutine(PlayAnimation(animation, animationItem.target, animationItem.shortAnim, delay));
				}
				else {
						animation.Play(this, animationItem.target, animationItem.shortAnim);
				}
				if (removeFromList) {
						// Queued items are always started from animQueue[0], so removing the item
						// here advances the queue.
						animQueue.Remove(animationItem);
				}
		}

		IEnumerator PlayAnimation (PowerUpShowAnimation animation, Vector3 targetPosition, bool quick, float delay)
		{
				yield return StartCoroutine(Ixtefen.Utils.WaitForSecondsIgnoreTimeScale(delay));
				animation.Play(this, targetPosition, quick);
		}

		public void RemoveAnimation (BoosterType boosterType)
		{
				if (animQueue != null) {
						// Only the first queued match is removed. The method returns right after
						// Remove, so the foreach never continues over the changed list.
						foreach (var anim in animQueue) {
								if (anim.type == boosterType) {
										animQueue.Remove(anim);
										return;
								}
						}
				}
				foreach (var anim in playingAnims) {
						// Animations already marked willKill are skipped, so repeated calls target
						// different animations. KillAnimation can call back and remove from
						// playingAnims, and the immediate return keeps the loop from going on
						// after that.
						if (anim.boosterType == boosterType && !anim.willKill) {
								anim.KillAnimation();
								return;
						}
				}
		}

		void Update ()
		{
				// Destruction waits until speedLiner's remaining particles have died out.
				if (destroyWhenAllAnimsFinished && speedLiner.particleCount == 0) {
						Destroy(gameObject);
				}
		}

		GameObject GetAnimationPrefab (BoosterType type)
		{
				foreach (var anim in prefabs) {
						if (anim.type == type) {
								return  anim.prefab;
						}
				}
				return null;
		}

		public void OnPowerUpShowAnimAppearAnimDidFinish (PowerUpShowAnimation anim)
		{
				// With nothing queued, speedLiner stops emitting. Otherwise, in the default mode,
				// the next queued animation starts now and overlaps the current one.
				if (animQueue == null || animQueue.Count == 0) {
						speedLiner.Stop();
				}
				else if (!playNextAnimationWhenCurrentFinish) {
						PlayAnimation(animQueue[0]);
				}
		}

		public void OnPowerUpShowAnimGotoPlaceAnimDidFinish (PowerUpShowAnimation anim)
		{
				controller.OnPowerUpShowAnimDidFinish(anim);
				OnPowerUpShowAnimDidFinish(anim);
		}

		public void OnPowerUpShowAnimKilled (PowerUpShowAnimation anim)
		{
				OnPowerUpShowAnimDidFinish(anim);
		}

		void OnPowerUpShowAnimDidFinish (PowerUpShowAnimation anim)
		{
				playingAnims.Remove(anim);

				if (playingAnims.Count == 0) {
						// Everything is done when nothing is playing and either the default mode
						// is used (queued items were already started at appearance) or the queue
						// is empty.
						if (!playNextAnimationWhenCurrentFinish || animQueue == null || animQueue.Count <= 0) {
								controller.OnPowerUpShowAllAnimDidFinish();
								destroyWhenAllAnimsFinished = true;
								return;
						}
				}
				// In sequential mode, the next queued animation starts only after one ends.
				if (playNextAnimationWhenCurrentFinish) {
						PlayAnimation(animQueue[0]);
				}

		}

		void Reset ()
		{
				// Playing animations are separate instantiated objects, so they are destroyed one
				// by one before the controller itself.
				foreach (var a in playingAnims) {
						Destroy(a.gameObject);
				}
				Destroy(gameObject);
		}

		void OnEnable ()
		{
				EventManager.OnGameReset += Reset;
		}
		
		void OnDisable ()
		{
				UnregisterEvents();
		}
		
		void OnDestroy ()
		{
				UnregisterEvents();
		}
		
		void UnregisterEvents ()
		{
				EventManager.OnGameReset -= Reset;
		}
}
/// <summary>
/// One inspector entry pairing a booster type with its prefab. The same class also carries the
/// target position and length of a queued request.
/// </summary>
[System.Serializable]
public class PowerUpShowItem
{
		public BoosterType type;

		public GameObject prefab;

		public bool shortAnim;

		[System.NonSerialized]
		public Vector3 target;

		public PowerUpShowItem (BoosterType boosterType, GameObject animation, Vector3 targetPosition, bool sortAnimation)
		{
				type = boosterType;
				prefab = animation;
				target = targetPosition;
				shortAnim = sortAnimation;
		}
}
