/// <summary>
/// The vehicles of the game; SetGarageVehicleName holds their display names.
/// </summary>
public enum VehicleType
{
	ClassicAmerican,
	Quad,
	RIB,
	CoastGuardBoat,
	MotorBoat,
	Hovercraft,
	CoastGuard,
	Six_Wheeler,
	FireTruck,
	Ambulance,
	CrossMotorbike,
	Quad_Stretchers,
	BigFiretruck,
	Predator,
	Princes
}

namespace ParkingGame
{
	/// <summary>
	/// The level sets; each has its folder of level files under Resources/Levels/.
	/// </summary>
	public enum GameMode
	{
		Career,
		Sandbox
	}

	public enum GameDifficulty
	{
		Normal,
		Hard
	}

	public enum GameplayType
	{
		SinglePlayer
	}

	/// <summary>
	/// The physics model of a vehicle prefab.
	/// </summary>
	public enum UnityVehicleType
	{
		CAR,
		BIKE
	}

	public enum LevelState
	{
		Locked,
		Unlocked,
		Gold
	}

	/// <summary>
	/// Integer preferences, stored under the member's name.
	/// </summary>
	public enum PrefNamesInt
	{
		WasHelpOpened
	}

	/// <summary>
	/// Parameters the remote configuration may set; the name is the parameter's key.
	/// </summary>
	public enum RemoteParamName
	{
		GAME_CONFIG_TIME_LIMIT_MULTIPLAYER,
		CONTINUE_TIME_INCREASE,
		CRASH_CONTINUE_TIME_BONUS
	}

	/// <summary>
	/// Item ids start at 1, so 0 is no item.
	/// </summary>
	public enum IAPItemID
	{
		iap_more_time = 1,
		iap_quad,
		iap_rib,
		iap_coast_guard_boat,
		iap_motor_boat,
		iap_hovercraft,
		iap_coast_guard,
		iap_six_wheeler,
		iap_fire_truck,
		iap_ambulance,
		iap_cross_motorbike,
		iap_quad_stretchers,
		iap_big_firetruck,
		iap_predator,
		iap_princes
	}

	/// <summary>
	/// Keys of LevelSettings.LevelParameters.
	/// </summary>
	public enum LevelSettingsParameters
	{
		DefaultTimeLimit
	}
}
