using System.Collections.Generic;
using IAP;
using Settings;

namespace ParkingGame.Levels
{
	/// <summary>
	/// Fits a level's stored settings to the chosen difficulty: the target time is scaled by the
	/// difficulty's factor, and by the extra-time item's multiplier once that item is bought.
	/// </summary>
	public class LevelSettingsModifierManager
	{
		private static readonly Dictionary<GameDifficulty, float> timeFactors = new Dictionary<GameDifficulty, float>
		{
			{ GameDifficulty.Normal, 1f },
			{ GameDifficulty.Hard, 0.8f }
		};

		private static readonly float iapTimeMultiplier = 1.5f;

		private static LevelSettingsModifierManager instance;

		public static LevelSettingsModifierManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new LevelSettingsModifierManager();
				}
				return instance;
			}
		}

		public LevelSettings ModifySettings(LevelSettings levelSettings, GameDifficulty difficulty)
		{
			LevelSettings modified = new LevelSettings(levelSettings);
			modified.TargetTime *= timeFactors[difficulty];
			if (StoreManager.Instance.ItemPurchuaseCheck(IAPItemID.iap_more_time))
			{
				modified.TargetTime *= GetIAPTimeMultiplier();
			}
			return modified;
		}

		public float GetIAPTimeMultiplier()
		{
			return iapTimeMultiplier;
		}
	}
}
