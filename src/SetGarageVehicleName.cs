/*
 * Shows a display name for the garage's current vehicle on a Label and keeps it in step with the
 * garage selection. Start subscribes to the config's change event and then pushes an initial value
 * through the same handler. The handler looks the type up in a fixed alias table and falls back to
 * the enum name. OnDestroy removes the subscription.
 */
using System.Collections.Generic;
using Garage;
using UnityEngine;

public class SetGarageVehicleName : MonoBehaviour
{
	public Label label;

	/// <summary>
	/// Types missing from this table show their raw enum name instead.
	/// </summary>
	public static Dictionary<VehicleType, string> aliases = new Dictionary<VehicleType, string>
	{
		{
			VehicleType.ClassicAmerican,
			"LIFE GUARD PICKUP"
		},
		{
			VehicleType.Quad,
			"QUAD BIKE PATROL"
		},
		{
			VehicleType.RIB,
			"RIB RESCUE BOAT"
		},
		{
			VehicleType.CoastGuardBoat,
			"COAST GUARD BOAT"
		},
		{
			VehicleType.MotorBoat,
			"MOTOR DINGHY"
		},
		{
			VehicleType.Hovercraft,
			"HOVERCRAFT"
		},
		{
			VehicleType.CoastGuard,
			"COASTGUARD TRUCK"
		},
		{
			VehicleType.Six_Wheeler,
			"BEACH PATROL TRUCK"
		},
		{
			VehicleType.FireTruck,
			"FIRE RESCUE TRUCK"
		},
		{
			VehicleType.Ambulance,
			"AMBULANCE"
		},
		{
			VehicleType.CrossMotorbike,
			"OFF-ROAD BIKE"
		},
		{
			VehicleType.Quad_Stretchers,
			"QUAD BIKE RESCUE"
		},
		{
			VehicleType.BigFiretruck,
			"FIRE ENGINE"
		},
		{
			VehicleType.Predator,
			"FIRE BOAT"
		},
		{
			VehicleType.Princes,
			"RESCUE BOAT"
		}
	};

	private void Awake()
	{
		if (label == null)
		{
			label = GetComponent<Label>();
		}
	}

	private void Start()
	{
		GarageConfigDataManager.Instance.Config.CurrentGarageVehicleTypeChanged += HandleCurrentGarageVehicleTypeChanged;
		// A value with no named enum member turns into a string of digits, so this check fails and
		// the level settings' vehicle type is shown instead.
		if (System.Enum.IsDefined(typeof(VehicleType), GarageConfigDataManager.Instance.Config.CurrentVehicleType.ToString()))
		{
			HandleCurrentGarageVehicleTypeChanged(GarageConfigDataManager.Instance.Config.CurrentVehicleType);
		}
		else
		{
			HandleCurrentGarageVehicleTypeChanged(Settings.GameSettings.Instance.levelSettings.VehicleType);
		}
	}

	private void HandleCurrentGarageVehicleTypeChanged(VehicleType vehicleType)
	{
		string value;
		if (aliases.TryGetValue(vehicleType, out value))
		{
			label.Text = value;
		}
		else
		{
			label.Text = vehicleType.ToString();
		}
	}

	private void OnDestroy()
	{
		// Detaching keeps the config from calling into this destroyed component.
		GarageConfigDataManager.Instance.Config.CurrentGarageVehicleTypeChanged -= HandleCurrentGarageVehicleTypeChanged;
	}
}
