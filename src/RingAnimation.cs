/*
 * Animates ring sprites. After its own delay, each ring fades in, fades out and scales from
 * startScale to endScale over totalTime. It loops until Stop, after which each ring ends at the
 * close of its current cycle. Awake hides the rings and caches their materials. Play restarts all
 * rings, and Disable hides them at once.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class RingAnimationItem
{
		public Transform sprite;
		public float delay;

		[System.NonSerialized]
		public Material material;
		[System.NonSerialized]
		public Color color;
		[System.NonSerialized]
		public float time;
		[System.NonSerialized]
		public bool isPlaying;
}

public class RingAnimation : MonoBehaviour
{
		public bool autoPlay = true;

		public float totalTime = 1f;

		public float appearTime = 0.375f;

		public float startAlpha = 1f;

		public float endAlpha;

		public float startScale = 1f;

		public float endScale;

		public List<RingAnimationItem> rings;

		float appearFraction;

		bool willStop;

		void Awake ()
		{
				foreach (var item in rings) {
						// Reading .material gives this renderer its own material instance, so
						// alpha changes affect only this sprite.
						var m = item.sprite.GetComponent<SpriteRenderer>().material;
						var color = m.color;
						color.a = 0f;
						m.color = color;
						item.material = m;
						item.color = color;
						item.sprite.localScale = new Vector3(startScale, startScale, 1f);
				}
				// Share of the cycle spent fading in. With 0.375 of 1, alpha rises to startAlpha
				// over the first 37.5% and then falls to endAlpha.
				appearFraction = appearTime / totalTime;
				if (autoPlay) {
						Play();
				}
		}

		void Update ()
		{
				foreach (var item in rings) {
						if (!item.isPlaying) {
								continue;
						}
						item.time += Time.deltaTime;
						if (item.time > item.delay) {
								// Normalized cycle progress, clamped to 1. For example, with delay
								// 0.2 and time 0.575, t is 0.375, the moment of peak alpha.
								var t = (item.time - item.delay) / totalTime;
								if (t > 1f) {
										t = 1f;
								}
								if (t < appearFraction) {
										item.color.a = Mathf.Lerp(0f, startAlpha, t / appearFraction);
								}
								else {
										item.color.a = Mathf.Lerp(startAlpha, endAlpha, (t - appearFraction) / (1 - appearFraction));
								}
								item.material.color = item.color;
								var s = Mathf.Lerp(startScale, endScale, t);
								item.sprite.localScale = new Vector3(s, s, 1f);
								// The exact comparison holds because t was clamped to exactly 1.
								if (t == 1f) {
										if (willStop) {
												item.isPlaying = false;
										}
										else {
												// Looping resets time to the delay, so a ring waits
												// out its delay only once per Play.
												item.time = item.delay;
										}
								}
						}
				}
		}

		public void Play ()
		{
				willStop = false;
				foreach (var item in rings) {
						item.time = 0;
						item.isPlaying = true;
				}
		}

		public void Stop ()
		{
				willStop = true;
		}

		public void Disable ()
		{
				foreach (var item in rings) {
						item.isPlaying = false;
						item.color.a = 0f;
						item.material.color = item.color;
				}
		}
}
