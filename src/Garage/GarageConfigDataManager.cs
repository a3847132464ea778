/*
 * Keeps one lazily created GarageConfig, reached through Instance. Its CurrentVehicleType setter
 * stores the new type first and then raises CurrentGarageVehicleTypeChanged with it, so listeners
 * read the value already in place. Assigning the same type again still fires the event.
 */
using System;

namespace Garage
{
	/// <summary>
	/// The garage's state: the vehicle type it currently shows, announced on each change.
	/// </summary>
	public class GarageConfigDataManager
	{
		private static GarageConfigDataManager instance;

		public static GarageConfigDataManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new GarageConfigDataManager();
				}
				return instance;
			}
		}

		public GarageConfig Config { get; private set; }

		private GarageConfigDataManager()
		{
			Config = new GarageConfig();
		}
	}

	public class GarageConfig
	{
		private VehicleType currentVehicleType;

		public VehicleType CurrentVehicleType
		{
			get
			{
				return currentVehicleType;
			}
			set
			{
				currentVehicleType = value;
				if (CurrentGarageVehicleTypeChanged != null)
				{
					CurrentGarageVehicleTypeChanged(value);
				}
			}
		}

		public event Action<VehicleType> CurrentGarageVehicleTypeChanged;
	}
}
