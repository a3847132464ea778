using System;
using System.Collections;
using UnityEngine;

namespace ParkingGame.Gameplay
{
	/// <summary>
	/// Decides whether the game ends after a crash or a time-out, and reports it once per call
	/// through ShouldGameEnd. A cruel crash fails at once; any other context, a crash or Other, is
	/// offered a continue through the "Continue" menu, with the level paused while it is open.
	/// Accepting a crash's continue first rewinds the recorded state; declining fails; a restart
	/// while the offer is open cancels it.
	/// </summary>
	public class CrashHandling : MonoBehaviour
	{
		public enum CrashContext
		{
			RegularCrash,
			CruelCrash,
			Other
		}

		public enum CrashHandlingResult
		{
			CrashHandlingFailed,
			CrashHandlingCanceled,
			CrashHandlingContinue
		}

		public static CrashHandling Instance { get; private set; }

		/// <summary>
		/// How far back a continued crash rewinds, in recorded seconds.
		/// </summary>
		[SerializeField] private float rewindSeconds = 3f;

		private bool isOfferOpen;
		private bool isCanceled;
		private bool isAccepted;

		public event Action<CrashHandlingResult> ShouldGameEnd;

		private void Awake()
		{
			Instance = this;
		}

		private void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}

		public void HandleCrash(CrashContext context, float delay = 0f)
		{
			StartCoroutine(CrashRoutine(context, delay));
		}

		/// <summary>
		/// Offers a continue without a rewind, as after a time-out.
		/// </summary>
		public void HandleContinue()
		{
			StartCoroutine(ContinueRoutine(false));
		}

		private IEnumerator CrashRoutine(CrashContext context, float delay)
		{
			yield return Util.WaitForGameSeconds(delay);

			if (context == CrashContext.CruelCrash)
			{
				OnShouldGameEnd(CrashHandlingResult.CrashHandlingFailed);
			}
			else
			{
				yield return StartCoroutine(ContinueRoutine(true));
			}
		}

		private IEnumerator ContinueRoutine(bool rewind)
		{
			isOfferOpen = true;
			isCanceled = false;
			MenuManager.Instance.MenuClosed += HandleMenuClosed;
			GameManager.Instance.GameRestart += HandleGameRestart;
			MenuManager.Instance.OpenMenu("Continue");
			GameManager.Instance.PauseLevel(true);

			while (isOfferOpen)
			{
				yield return null;
			}

			GameManager.Instance.PauseLevel(false);
			MenuManager.Instance.MenuClosed -= HandleMenuClosed;
			GameManager.Instance.GameRestart -= HandleGameRestart;

			if (isCanceled)
			{
				OnShouldGameEnd(CrashHandlingResult.CrashHandlingCanceled);
			}
			else if (!isAccepted)
			{
				OnShouldGameEnd(CrashHandlingResult.CrashHandlingFailed);
			}
			else
			{
				if (rewind && GameStateRecorder.Instance != null && GameStateRecorder.Instance.RecordingEnabled && GameStateRecorder.Instance.HasRecording)
				{
					yield return StartCoroutine(GameStateRecorder.Instance.Rewind(rewindSeconds));
				}
				OnShouldGameEnd(CrashHandlingResult.CrashHandlingContinue);
			}
		}

		private void HandleMenuClosed(MenuWindow window)
		{
			if (window.name == "Continue")
			{
				isAccepted = window.Accepted;
				isOfferOpen = false;
			}
		}

		private void HandleGameRestart()
		{
			isCanceled = true;
			isOfferOpen = false;
			MenuManager.Instance.CloseMenu("Continue");
		}

		private void OnShouldGameEnd(CrashHandlingResult result)
		{
			if (ShouldGameEnd != null)
			{
				ShouldGameEnd(result);
			}
		}
	}
}
