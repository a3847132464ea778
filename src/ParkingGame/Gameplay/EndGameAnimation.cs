using System;
using System.Collections;
using UnityEngine;

namespace ParkingGame.Gameplay
{
	/// <summary>
	/// The animation played between the end of play and the end screen. It runs for duration
	/// seconds of game time and then raises AnimationFinished, unless it is stopped first.
	/// </summary>
	public class EndGameAnimation : MonoBehaviour
	{
		[SerializeField] private float duration = 2f;

		public bool IsPlaying { get; private set; }

		/// <summary>
		/// A call while the animation plays lets it go on.
		/// </summary>
		public void Play()
		{
			if (!IsPlaying)
			{
				IsPlaying = true;
				StartCoroutine("PlayRoutine");
			}
		}

		public void Stop()
		{
			StopCoroutine("PlayRoutine");
			IsPlaying = false;
		}

		private IEnumerator PlayRoutine()
		{
			yield return Util.WaitForGameSeconds(duration);

			IsPlaying = false;
			OnAnimationFinished();
		}

		public event Action AnimationFinished;

		private void OnAnimationFinished()
		{
			if (AnimationFinished != null)
			{
				AnimationFinished();
			}
		}
	}
}
