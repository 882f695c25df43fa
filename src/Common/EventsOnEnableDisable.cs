using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Client.Common
{
	sealed internal class EventsOnEnableDisable : MonoBehaviour
	{
		#region Serialized properties

		/// <summary>
		/// Seconds; zero or negative invokes the enable events synchronously inside OnEnable.
		/// </summary>
		public float DelayOnEnable;
		// don't forget to bind presets to this in Unity Inspector
		public UnityEvent EventsOnEnable;
		// don't forget to bind presets to this in Unity Inspector
		public UnityEvent EventsOnDisable;

		#endregion

		#region Custom

		/// <summary>
		/// This function really looks like Event Trigger, isn't it?
		/// :)
		/// </summary>
		public void EnableEvent()
		{
			// just in case if there is nothing to Trigger-Event :)
			if (EventsOnEnable != null)
			{
				// trigger event if there's no delay is set 
				if (DelayOnEnable <= 0f)
				{
					EventsOnEnable.Invoke();
				}
				else {
					// since there's a valid delay on Enabling - let's yield the event after specified time
					StartCoroutine(OnDelayedActions());
				}
			}
		}

		public void DisableEvent()
		{
			// trigger event only if it's not null
			if (EventsOnDisable != null)
			{
				EventsOnDisable.Invoke();
			}
		}

		#endregion

		#region Unity

		private void OnEnable()
		{
			// trigger event ON Enable
			EnableEvent();
		}

		private void OnDisable()
		{
			// trigger event ON Disable
			DisableEvent();
		}

		#endregion

		#region Coroutines

		/// <summary>
		/// Deactivating the GameObject stops this coroutine, so deactivating within the delay drops
		/// the pending enable events while the disable events still fire.
		/// </summary>
		private IEnumerator OnDelayedActions()
		{
			// WaitForSeconds counts scaled time, so with Time.timeScale at 0 the enable events
			// stay pending.
			yield return new WaitForSeconds(DelayOnEnable);
			EventsOnEnable.Invoke();
		}

		#endregion
	}
}
