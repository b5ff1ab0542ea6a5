/*
 * Once enabled, polls this object's ParticleSystem every half second. When neither it nor its
 * children has a live particle, it optionally sends onCompleteMethod to onCompleteReceiver, then
 * deactivates or destroys the object. With AlsoDoWhenGameReset set, the game reset event triggers
 * the same deactivate-or-destroy action immediately.
 */
using UnityEngine;
using System.Collections;

public class ParticleDestroyer : MonoBehaviour
{
		public bool OnlyDeactivate;

		public bool AlsoDoWhenGameReset;

		[System.NonSerialized]
		public GameObject onCompleteReceiver;

		[System.NonSerialized]
		public string onCompleteMethod;

		ParticleSystem particleSystem;

		void Awake ()
		{
				particleSystem = GetComponent <ParticleSystem>();
		}

		IEnumerator CheckIfAlive ()
		{
				while (true) {
						yield return new WaitForSeconds(0.5f);
						// IsAlive(true) also checks child particle systems.
						if (!particleSystem.IsAlive(true)) {
								OnParticleAnimDidFinish();
								break;
						}
				}
		}

		void OnParticleAnimDidFinish ()
		{
				// The message is sent only when both the receiver and the method name are set.
				if (onCompleteReceiver != null && onCompleteMethod != null) {
						onCompleteReceiver.SendMessage(onCompleteMethod);
				}
				DoAction();
		}

		void DoAction ()
		{
				if (OnlyDeactivate) {
						gameObject.SetActive(false);
				}
				else {
						Destroy(gameObject);
				}
		}
	
		void OnEnable ()
		{
				// The poll starts on each enable, so enabling the component is what begins
				// cleanup.
				StartCoroutine("CheckIfAlive");
				if (AlsoDoWhenGameReset) {
						EventManager.OnGameReset += DoAction;
				}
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
				// Removal checks the same flag as the add in OnEnable, so the flag should not
				// change while the component is enabled.
				if (AlsoDoWhenGameReset) {
						EventManager.OnGameReset -= DoAction;
				}
		}
}
