using System.Collections.Generic;

namespace ParkingGame
{
	/// <summary>
	/// The vehicles in store order (each owns five consecutive levels of the level list) and the
	/// item that buys each paid vehicle; the first vehicle is free.
	/// </summary>
	public static class IAPStoreData
	{
		public static readonly VehicleType[] IAPvehicleTypesOrder =
		{
			VehicleType.ClassicAmerican, VehicleType.Quad, VehicleType.RIB, VehicleType.CoastGuardBoat, VehicleType.MotorBoat,
			VehicleType.Hovercraft, VehicleType.CoastGuard, VehicleType.Six_Wheeler, VehicleType.FireTruck, VehicleType.Ambulance,
			VehicleType.CrossMotorbike, VehicleType.Quad_Stretchers, VehicleType.BigFiretruck, VehicleType.Predator, VehicleType.Princes
		};

		public static readonly Dictionary<VehicleType, IAPItemID> vehiclesToIAPsMap = new Dictionary<VehicleType, IAPItemID>
		{
			{ VehicleType.Quad, IAPItemID.iap_quad },
			{ VehicleType.RIB, IAPItemID.iap_rib },
			{ VehicleType.CoastGuardBoat, IAPItemID.iap_coast_guard_boat },
			{ VehicleType.MotorBoat, IAPItemID.iap_motor_boat },
			{ VehicleType.Hovercraft, IAPItemID.iap_hovercraft },
			{ VehicleType.CoastGuard, IAPItemID.iap_coast_guard },
			{ VehicleType.Six_Wheeler, IAPItemID.iap_six_wheeler },
			{ VehicleType.FireTruck, IAPItemID.iap_fire_truck },
			{ VehicleType.Ambulance, IAPItemID.iap_ambulance },
			{ VehicleType.CrossMotorbike, IAPItemID.iap_cross_motorbike },
			{ VehicleType.Quad_Stretchers, IAPItemID.iap_quad_stretchers },
			{ VehicleType.BigFiretruck, IAPItemID.iap_big_firetruck },
			{ VehicleType.Predator, IAPItemID.iap_predator },
			{ VehicleType.Princes, IAPItemID.iap_princes }
		};
	}

	public static class PluginManagerUtil
	{
		/// <summary>
		/// The remote parameter as a number, or the given value when it is unset or not a number.
		/// </summary>
		public static float GetRemoteParameterFloat(RemoteParamName name, float defaultValue)
		{
			float value;
			if (float.TryParse(PluginManager.GetRemoteParameter(name.ToString()), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
			{
				return value;
			}
			return defaultValue;
		}
	}
}
