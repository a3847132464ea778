namespace ParkingGame.VehicleSettings
{
	/// <summary>
	/// Sets up the loaded vehicle for the chosen difficulty and vehicle type.
	/// </summary>
	public class VehicleSettingsManager
	{
		private static VehicleSettingsManager instance;

		public static VehicleSettingsManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new VehicleSettingsManager();
				}
				return instance;
			}
		}

		/// <summary>
		/// The level loads the vehicle prefab made for this type and difficulty
		/// (LevelDataManager.CreateVehiclePath), so its settings come with it and nothing is left
		/// to change here.
		/// </summary>
		public void LoadVehicleSettings(GameDifficulty gameDifficulty, VehicleType vehicleType)
		{
		}
	}
}
