/*
 * Base for level-finish rules. Update polls the subclass's CanEndGame every frame once the game
 * has started and no end animation is playing, then calls EndGame, which raises FinishGame.
 * finishTriggered makes this happen only once until LevelLoaded clears it, and overrides of
 * EndGame must call the base to keep the event.
 */
using ParkingGame.Gameplay;
using System;
using UnityEngine;

namespace ParkingGame.Levels
{
	public abstract class GameFinishMonitor : LevelElement
	{
		private bool finishTriggered;

		public event Action FinishGame;

		protected override void Awake()
		{
			if (Application.isPlaying)
			{
				base.Awake();
				GameManager.Instance.LevelLoaded += HandleLevelLoaded;
			}
		}

		protected override void OnDestroy()
		{
			if (Application.isPlaying)
			{
				base.OnDestroy();
				if (GameManager.Instance != null)
				{
					GameManager.Instance.LevelLoaded -= HandleLevelLoaded;
				}
			}
		}

		private void HandleLevelLoaded()
		{
			finishTriggered = false;
		}

		protected virtual void Update()
		{
			if (Application.isPlaying && GameManager.Instance.IsGameStarted && !finishTriggered && CanEndGame() && !GameManager.Instance.EndGameAnimation.IsPlaying)
			{
				finishTriggered = true;
				EndGame();
			}
		}

		protected virtual void EndGame()
		{
			OnFinishGame();
		}

		public void OnFinishGame()
		{
			if (this.FinishGame != null)
			{
				this.FinishGame();
			}
		}

		protected abstract bool CanEndGame();
	}
}
