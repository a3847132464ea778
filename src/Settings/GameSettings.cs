/*
 * Holds a lazily created single instance with the active level settings and a copy of the settings
 * as loaded. ResetLevelSettingsToLoaded copies mode, difficulty, level name and vehicle type back
 * through the property setters. Each setter raises its change event, and setting the mode also
 * reloads its config.
 */
using System;
using System.Xml.Serialization;

namespace Settings
{
	[Serializable]
	public class GameSettings
	{
		public LevelSettings levelSettings;

		public LevelSettings loadedLevelSettings;

		private static GameSettings instance;

		public int CurrentHint
		{
			get;
			set;
		}

		public DateTime LastActive
		{
			get;
			set;
		}

		public static GameSettings Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new GameSettings();
				}
				return instance;
			}
		}

		private GameSettings()
		{
			levelSettings = new LevelSettings();
			loadedLevelSettings = new LevelSettings();
		}

		public void ResetLevelSettingsToLoaded()
		{
			levelSettings.GameMode = loadedLevelSettings.GameMode;
			levelSettings.GameDifficulty = loadedLevelSettings.GameDifficulty;
			levelSettings.LevelName = loadedLevelSettings.LevelName;
			levelSettings.VehicleType = loadedLevelSettings.VehicleType;
		}
	}
}
