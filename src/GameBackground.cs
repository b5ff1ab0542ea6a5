/*
 * Moves, rotates, shakes and tints the background. Pan and Rotate set the root transform directly
 * from a ratio. Shakes and fades are HOTween tweens tagged with the game tween id. The shake moves
 * the first child, and the fades tint that child's material. Fades and resets come in through
 * EventManager, and the fading flag lets a reset stop an unfinished fade and restore white.
 */
using UnityEngine;
using Holoville.HOTween;

public class GameBackground : MonoBehaviour {
	
	const float MAX_PAN_POSITION = 0.2f;
	
	/// <summary>
	/// Kept so that Pan changes only x and keeps the y and z set by Init.
	/// </summary>
	Vector3 pos;
	
	Transform content;
	Renderer contentRenderer;
	
	bool fading;
	
	void Awake() {
		
		content = transform.GetChild(0);
		contentRenderer = content.GetComponent<Renderer>();
	}
	
	public void Init(Vector3 position) {
		
		pos = transform.position = position;
	}
	
	public void Pan(float ratio) {
		
		// A ratio of 1 gives x = -0.2, and a ratio of -1 gives x = 0.2.
		pos.x = -MAX_PAN_POSITION * ratio;
		transform.position = pos;
	}
	
	public void Rotate(float ratio) {
		
		transform.rotation = Quaternion.Euler(0f, 15f*ratio, 0f);
	}
	
	public void Shake(float magnitude, float time, UpdateType updateType = UpdateType.Update) {
		
		// This local shadows the field. Each axis gets 0.5 to 1 times the magnitude, with a random
		// sign.
		Vector3 pos = Vector3.zero;
		pos.x += magnitude*Random.Range(0.5f, 1f) * (Random.Range(0,2) == 0 ? 1f : -1f);
		pos.y += magnitude*Random.Range(0.5f, 1f) * (Random.Range(0,2) == 0 ? 1f : -1f);
		
		TweenParms parms = new TweenParms();
		parms.IntId(iSlash.Config.tweenIdGame);
		parms.Prop("localPosition", pos);
		parms.UpdateType(updateType);
		parms.OnComplete(OnShakeAnimComplete);
		
		// The shake moves the child, so it doesn't fight Pan or Rotate on the root. On completion
		// the child snaps back to zero.
		HOTween.Shake(content, time, parms, 0.1f, 0.12f);
	}
	
	void OnShakeAnimComplete() {
		
		content.localPosition = Vector3.zero;
	}
	
	void FadeToBlack(float amount, float time, float delay) {
		
		fading = true;
		
		// An amount of 0.3 gives 0.7 grey, and an amount of 1 gives black.
		float value = 1f - amount;
		
		TweenParms parms = new TweenParms();
		parms.IntId(iSlash.Config.tweenIdGame);
		parms.Prop("color", new Color(value, value, value, 1f));
		parms.Delay(delay);
		parms.OnComplete(OnFadeDidFinish);
		HOTween.To(contentRenderer.material, time, parms);
	}
	
	void FadeToWhite(float time, float delay) {
		
		fading = true;
		
		TweenParms parms = new TweenParms();
		parms.IntId(iSlash.Config.tweenIdGame);
		parms.Prop("color", Color.white);
		parms.Delay(delay);
		parms.OnComplete(OnFadeDidFinish);
		HOTween.To(contentRenderer.material, time, parms);
	}
	
	void OnFadeDidFinish() {
		fading = false;
	}
	
	void Reset() {
		
		// Acts only while a fade is running. A fade that has already completed keeps its color.
		if (fading) {
			HOTween.Kill(contentRenderer.material);
			contentRenderer.material.color = Color.white;
			fading = false;
		}
	}
	
	void OnEnable() {
		EventManager.OnFadeToBlack += FadeToBlack;
		EventManager.OnFadeToWhite += FadeToWhite;
		EventManager.OnGameReset += Reset;
	}
	
	void OnDisable() {
		UnregisterEvents();
	}
	
	void OnDestroy() {
		UnregisterEvents();
	}
	
	void UnregisterEvents() {
		EventManager.OnFadeToBlack -= FadeToBlack;
		EventManager.OnFadeToWhite -= FadeToWhite;
		EventManager.OnGameReset -= Reset;
	}
}
