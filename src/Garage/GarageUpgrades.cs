namespace Garage
{
	/// <summary>
	/// The garage's upgrades of a vehicle, applied to its car physics before the drivetrain starts.
	/// </summary>
	public static class GarageUpgrades
	{
		/// <summary>
		/// The garage sells no upgrades in this build, and the car physics stand-in takes no tuning,
		/// so a vehicle drives with its prefab's settings.
		/// </summary>
		public static void LoadUpgradedUnityCarSettings(VehicleType vehicleType)
		{
		}
	}
}
