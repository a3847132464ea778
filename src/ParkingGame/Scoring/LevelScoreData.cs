using System;
using System.Collections.Generic;
using DataManagement;
using ParkingGame.Levels;

namespace ParkingGame.Scoring
{
	/// <summary>
	/// The player's record of one level: its state, best score and time (0 = none yet) and stars.
	/// </summary>
	[Serializable]
	public class LevelScoreData
	{
		public LevelState LevelState;
		public int ScoreBest;
		public float TimeBest;
		public int StarCount;
	}

	/// <summary>
	/// The records of a mode's levels, one list per mode, difficulty and vehicle, kept in prefs.
	/// </summary>
	public class LevelScoreDataManager : DocsDataManager
	{
		private static LevelScoreDataManager instance;

		public static LevelScoreDataManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new LevelScoreDataManager();
				}
				return instance;
			}
		}

		public event Action<GameMode, GameDifficulty, VehicleType, int> LevelUnlocked;

		public event Action AllLevelsUnlocked;

		private string CreateDataPath(GameMode mode, GameDifficulty difficulty, VehicleType vehicleType)
		{
			return "Scores/" + mode + "/" + difficulty + "/" + vehicleType;
		}

		/// <summary>
		/// One record per level of the mode's level list. Levels never played are added locked,
		/// except a mode's first level, which is open.
		/// </summary>
		public List<LevelScoreData> LoadModeScores(GameMode mode, GameDifficulty difficulty, VehicleType vehicleType)
		{
			List<LevelScoreData> scores = LoadData<List<LevelScoreData>>(CreateDataPath(mode, difficulty, vehicleType)) ?? new List<LevelScoreData>();
			int levelCount = LevelDataManager.Instance.GetLevelList(mode).Length;
			while (scores.Count < levelCount)
			{
				LevelScoreData score = new LevelScoreData();
				score.LevelState = scores.Count == 0 ? LevelState.Unlocked : LevelState.Locked;
				scores.Add(score);
			}
			return scores;
		}

		/// <summary>
		/// Saves the records after unlocking the level that follows each passed (starred) level.
		/// LevelUnlocked is raised for each level opened, and AllLevelsUnlocked once none is left locked.
		/// </summary>
		public void SaveModeScores(List<LevelScoreData> scores, GameMode mode, GameDifficulty difficulty, VehicleType vehicleType)
		{
			List<int> unlocked = new List<int>();
			for (int i = 0; i + 1 < scores.Count; i++)
			{
				if (scores[i].LevelState != LevelState.Locked && scores[i].StarCount > 0 && scores[i + 1].LevelState == LevelState.Locked)
				{
					scores[i + 1].LevelState = LevelState.Unlocked;
					unlocked.Add(i + 1);
				}
			}

			SaveData(CreateDataPath(mode, difficulty, vehicleType), scores);

			foreach (int index in unlocked)
			{
				OnLevelUnlocked(mode, difficulty, vehicleType, index);
			}
			if (unlocked.Count > 0 && scores.TrueForAll(x => x.LevelState != LevelState.Locked))
			{
				OnAllLevelsUnlocked();
			}
		}

		private void OnLevelUnlocked(GameMode mode, GameDifficulty difficulty, VehicleType vehicleType, int levelIndex)
		{
			if (LevelUnlocked != null)
			{
				LevelUnlocked(mode, difficulty, vehicleType, levelIndex);
			}
		}

		private void OnAllLevelsUnlocked()
		{
			if (AllLevelsUnlocked != null)
			{
				AllLevelsUnlocked();
			}
		}
	}
}
