/*
 * Stores the player's level choice and announces changes. Every setter stores its value and raises
 * its own event, and setting GameMode first loads that mode's config. SceneryName and VehicleType
 * are resolved on read: the current mode config's entry for this level comes first, then the
 * mode's own value, then the stored one.
 */
using ParkingGame;
using ParkingGame.GameConfiguration;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Settings
{
	[Serializable]
	public class LevelSettings
	{
		private GameplayType gameplayType;

		private string levelName = "level01";

		private string sceneryName = string.Empty;

		private GameMode gameMode;

		private GameDifficulty gameDifficulty;

		private VehicleType vehicleType;

		/// <summary>
		/// The level's time in seconds; a negative value marks a level without a time limit.
		/// </summary>
		public float TargetTime { get; set; }

		public bool IsStep { get; set; }

		public Dictionary<LevelSettingsParameters, object> LevelParameters = new Dictionary<LevelSettingsParameters, object>();

		/// <summary>
		/// The step levels that follow this level, by step number from 1.
		/// </summary>
		public Dictionary<int, string> LevelSteps = new Dictionary<int, string>();

		public GameplayType GameplayType
		{
			get
			{
				return gameplayType;
			}
			set
			{
				gameplayType = value;
				OnGameplayTypeChanged(gameplayType);
			}
		}

		public string LevelName
		{
			get
			{
				return levelName;
			}
			set
			{
				levelName = value;
				OnSettingChanged();
			}
		}

		public string SceneryName
		{
			get
			{
				return GetSceneryName();
			}
			set
			{
				sceneryName = value;
				OnSettingChanged();
			}
		}

		public GameMode GameMode
		{
			get
			{
				return gameMode;
			}
			set
			{
				gameMode = value;
				GameConfigDataManager.Instance.LoadGameModeConfig(gameMode);
				OnGameModeChanged(value);
				OnSettingChanged();
			}
		}

		public VehicleType VehicleType
		{
			get
			{
				return GetVehicleType();
			}
			set
			{
				vehicleType = value;
				OnVehicleTypeChanged(value);
				OnSettingChanged();
			}
		}

		public GameDifficulty GameDifficulty
		{
			get
			{
				return gameDifficulty;
			}
			set
			{
				gameDifficulty = value;
				OnGameDifficultyChanged(value);
				OnSettingChanged();
			}
		}

		/// <summary>
		/// A fresh instance starts with the zero value of each enum. If zero is not a defined
		/// GameMode or VehicleType member, the first defined member is used instead, and the mode's
		/// config is loaded at once.
		/// </summary>
		public LevelSettings()
		{
			gameDifficulty = GameDifficulty.Normal;

			if (!Enum.IsDefined(typeof(VehicleType), vehicleType))
			{
				vehicleType = GetFirstDefinedEnum<VehicleType>();
			}

			if (!Enum.IsDefined(typeof(GameMode), gameMode))
			{
				gameMode = GetFirstDefinedEnum<GameMode>();
			}

			GameConfigDataManager.Instance.LoadGameModeConfig(gameMode);
		}

		/// <summary>
		/// Copies the backing fields directly, so no events fire and no mode config is loaded;
		/// gameplayType is not copied.
		/// </summary>
		public LevelSettings(LevelSettings levelSettings)
		{
			levelName = levelSettings.levelName;
			sceneryName = levelSettings.sceneryName;
			vehicleType = levelSettings.vehicleType;
			gameMode = levelSettings.gameMode;
			gameDifficulty = levelSettings.gameDifficulty;
			TargetTime = levelSettings.TargetTime;
			IsStep = levelSettings.IsStep;
			LevelParameters = levelSettings.LevelParameters;
			LevelSteps = levelSettings.LevelSteps;
		}

		/// <summary>
		/// For example, if this level's entry has an empty scenery name, the mode's scenery name is
		/// used, and if that is also empty, the stored field is returned.
		/// </summary>
		private string GetSceneryName()
		{
			GameModeConfig modeConfig = GameConfigDataManager.Instance.ModeConfig;
			if (modeConfig != null)
			{
				ModeLevelConfig value;
				if (modeConfig.LevelsConfig != null && modeConfig.LevelsConfig.TryGetValue(LevelName, out value) && !string.IsNullOrEmpty(value.SceneryName))
				{
					return value.SceneryName;
				}
				if (!string.IsNullOrEmpty(modeConfig.SceneryName))
				{
					return modeConfig.SceneryName;
				}
			}
			return sceneryName;
		}

		private VehicleType GetVehicleType()
		{
			GameModeConfig modeConfig = GameConfigDataManager.Instance.ModeConfig;
			if (modeConfig != null)
			{
				ModeLevelConfig value;
				if (modeConfig.LevelsConfig != null && modeConfig.LevelsConfig.TryGetValue(LevelName, out value) && Enum.IsDefined(typeof(VehicleType), value.VehicleType))
				{
					return value.VehicleType;
				}
				if (Enum.IsDefined(typeof(VehicleType), modeConfig.VehicleType))
				{
					return modeConfig.VehicleType;
				}
			}
			return vehicleType;
		}

		/// <summary>
		/// Enum.GetValues returns members sorted by their unsigned magnitude, so this picks the
		/// first in that order. An enum with no members gives default(T).
		/// </summary>
		private T GetFirstDefinedEnum<T>() where T : struct
		{
			if (!typeof(T).IsEnum)
			{
				throw new ArgumentException("T must be an enumerated type");
			}
			Array values = Enum.GetValues(typeof(T));
			if (values.Length > 0)
			{
				return (T)values.GetValue(0);
			}
			return default(T);
		}

		/// <summary>
		/// Compares by underlying value: the current mode counts if it is Sandbox or any member
		/// with a higher value. The result is false when the enum has no Sandbox member.
		/// </summary>
		public bool IsModeSandbox()
		{
			if (Enum.IsDefined(typeof(GameMode), "Sandbox"))
			{
				return this.GameMode >= (GameMode)Enum.Parse(typeof(GameMode), "Sandbox");
			}
			return false;
		}

		public event Action<GameplayType> GameplayTypeChanged;

		private void OnGameplayTypeChanged(GameplayType gameType)
		{
			if (this.GameplayTypeChanged != null)
			{
				this.GameplayTypeChanged(gameType);
			}
		}

		public event Action<GameMode> GameModeChanged;

		private void OnGameModeChanged(GameMode gameMode)
		{
			if (this.GameModeChanged != null)
			{
				this.GameModeChanged(gameMode);
			}
		}

		public event Action<VehicleType> VehicleTypeChanged;

		private void OnVehicleTypeChanged(VehicleType vehicleType)
		{
			if (this.VehicleTypeChanged != null)
			{
				this.VehicleTypeChanged(vehicleType);
			}
		}

		public event Action<GameDifficulty> GameDifficultyChanged;

		private void OnGameDifficultyChanged(GameDifficulty gameDifficulty)
		{
			if (this.GameDifficultyChanged != null)
			{
				this.GameDifficultyChanged(gameDifficulty);
			}
		}

		private void OnSettingChanged()
		{
		}
	}
}
