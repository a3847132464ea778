using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using DataManagement;
using ParkingGame.Levels;

namespace ParkingGame.GameConfiguration
{
	public enum ScoringMode
	{
		Points,
		ReversedTime,
		Drift,
		Comfort
	}

	public enum TimeFlow
	{
		Increase,
		Decrease
	}

	public enum TimeoutBehaviour
	{
		EndGame
	}

	public class TimeSettings
	{
		public TimeFlow TimeFlow;
		public TimeoutBehaviour TimeoutBehaviour;
		public float TimeLimitMultiplier = 1;
		public float ContinueTimeIncrease;
	}

	/// <summary>
	/// The rules of the game, from Resources/GameConfiguration/GameConfig.
	/// </summary>
	public class GameConfig
	{
		public ScoringMode ScoringMode;
		public TimeSettings TimeSettings = new TimeSettings();
		public GameMode[] GameModeOrder = new GameMode[0];
	}

	/// <summary>
	/// A level's entry in its mode config. A VehicleType left out of the XML stays undefined, so
	/// the mode's or the player's choice applies.
	/// </summary>
	public class ModeLevelConfig
	{
		[XmlAttribute]
		public string Name;
		public string SceneryName;
		public VehicleType VehicleType = (VehicleType)(-1);
	}

	/// <summary>
	/// A mode's config, from Resources/GameConfiguration/{mode}: the mode's scenery and vehicle and
	/// the entries of its levels by name.
	/// </summary>
	public class GameModeConfig
	{
		public string SceneryName;
		public VehicleType VehicleType = (VehicleType)(-1);

		[XmlIgnore]
		public Dictionary<string, ModeLevelConfig> LevelsConfig = new Dictionary<string, ModeLevelConfig>();

		[XmlArray("LevelsConfig")]
		public ModeLevelConfig[] Levels
		{
			get { return LevelsConfig.Values.ToArray(); }
			set { LevelsConfig = value.ToDictionary(x => x.Name); }
		}
	}

	public class GameConfigDataManager : XMLResourcesDataManager
	{
		private static readonly string configFolder = "GameConfiguration/";

		private static GameConfigDataManager instance;

		public static GameConfigDataManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new GameConfigDataManager();
				}
				return instance;
			}
		}

		public GameConfig Config { get; private set; }

		/// <summary>
		/// The config of the mode loaded last; null when that mode has none.
		/// </summary>
		public GameModeConfig ModeConfig { get; private set; }

		private GameConfigDataManager()
		{
			Config = LoadData<GameConfig>(configFolder + "GameConfig");
		}

		public void LoadGameModeConfig(GameMode mode)
		{
			ModeConfig = LoadData<GameModeConfig>(configFolder + mode.ToString());
			ListManager.SetModeLevels(mode, ModeConfig);
		}
	}

	/// <summary>
	/// The current mode's configured levels without their steps, which are kept apart under
	/// Levels/steps: each vehicle owns five consecutive entries.
	/// </summary>
	public static class ListManager
	{
		public static KeyValuePair<string, ModeLevelConfig>[] levelsWithousSubs = new KeyValuePair<string, ModeLevelConfig>[0];

		public static bool LevelsWithoutSubsDone { get; private set; }

		public static void SetModeLevels(GameMode mode, GameModeConfig modeConfig)
		{
			string[] modeLevels = LevelDataManager.Instance.GetLevelList(mode);
			levelsWithousSubs = modeConfig == null ? new KeyValuePair<string, ModeLevelConfig>[0] :
				modeConfig.LevelsConfig.Where(x => modeLevels.Contains(x.Key)).ToArray();
			LevelsWithoutSubsDone = true;
		}
	}
}
