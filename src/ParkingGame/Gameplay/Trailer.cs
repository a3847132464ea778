using System;
using System.Collections;
using ParkingGame.Vehicles;
using UnityEngine;

namespace ParkingGame.Gameplay
{
	/// <summary>
	/// A trailer of the player's vehicle, ordered by index. Like the vehicle, it reports entering
	/// (after the trigger's wait time) and leaving an EndGameTrigger, with its index.
	/// </summary>
	public class Trailer : MonoBehaviour
	{
		public int index;

		private bool isInEndGameTrigger;
		private Coroutine enterRoutine;

		private void OnTriggerEnter(Collider other)
		{
			EndGameTrigger trigger = other.GetComponent<EndGameTrigger>();
			if (trigger != null)
			{
				enterRoutine = StartCoroutine(EnterEndGameTrigger(trigger));
			}
		}

		private IEnumerator EnterEndGameTrigger(EndGameTrigger trigger)
		{
			yield return Util.WaitForGameSeconds(trigger.waitTimeBeforeGameEnd);

			isInEndGameTrigger = true;
			if (EndGameTriggerEntered != null)
			{
				EndGameTriggerEntered(trigger.transform, index);
			}
		}

		private void OnTriggerExit(Collider other)
		{
			if (other.GetComponent<EndGameTrigger>() == null)
			{
				return;
			}
			if (enterRoutine != null)
			{
				StopCoroutine(enterRoutine);
			}
			if (isInEndGameTrigger)
			{
				isInEndGameTrigger = false;
				if (EndGameTriggerExited != null)
				{
					EndGameTriggerExited(other.transform, index);
				}
			}
		}

		public event Action<Transform, int> EndGameTriggerEntered;
		public event Action<Transform, int> EndGameTriggerExited;
	}
}
