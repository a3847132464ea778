using System.IO;
using ParkingGame.Gameplay;
using Settings;
using UnityEngine;
using ValvitixGhost;

namespace ParkingGame.Levels
{
	/// <summary>
	/// Puts the followed car of a follow level on the road: once the level is loaded, the ghost library
	/// loads the level's recorded path (the text asset Ghosts/{level name}) on a copy of ghostCarPrefab,
	/// which drives it when the game starts. With recordGhostData set, the player's drive is recorded
	/// instead and written to the persistent data folder as {level name}.txt when the game ends.
	/// </summary>
	public class GhostLevelElement : LevelElement
	{
		public bool recordGhostData;

		public GameObject ghostCarPrefab;

		private string LevelName
		{
			get { return GameSettings.Instance.loadedLevelSettings.LevelName; }
		}

		protected override void Awake()
		{
			if (Application.isPlaying)
			{
				base.Awake();
				GameManager.Instance.LevelLoaded += HandleLevelLoaded;
				GameManager.Instance.GameStarted += HandleGameStarted;
				GameManager.Instance.EndGameAnimationStarted += HandleEndGameAnimationStarted;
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
					GameManager.Instance.GameStarted -= HandleGameStarted;
					GameManager.Instance.EndGameAnimationStarted -= HandleEndGameAnimationStarted;
				}
			}
		}

		private void HandleLevelLoaded()
		{
			if (!recordGhostData)
			{
				GhostManager.Instance.LoadGhost(((TextAsset)Resources.Load("Ghosts/" + LevelName)).text, ghostCarPrefab);
			}
		}

		private void HandleGameStarted()
		{
			if (recordGhostData)
			{
				GhostManager.Instance.StartRecording(GameManager.Instance.Vehicle.transform);
			}
			else
			{
				GhostManager.Instance.ghostCar.enabled = true;
			}
		}

		private void HandleEndGameAnimationStarted()
		{
			if (recordGhostData)
			{
				GhostManager.Instance.StopRecording(Path.Combine(Application.persistentDataPath, LevelName + ".txt"));
			}
		}
	}
}
