/*
 * Reads the player's steering setup once in Awake from the SteeringSetup PlayerPrefs integer and
 * exposes it through Instance, which OnDestroy clears only while it still points here.
 */
using UnityEngine;

namespace ParkingGame.Gameplay
{
	public enum SteeringSetupName
	{
		Native,
		Boat,
		Binoculars
	}

	public class SteeringSetup
	{
		public SteeringSetupName setupName;
	}

	/// <summary>
	/// Holds the steering setup the player chose, saved in PlayerPrefs.
	/// </summary>
	public class SteeringOptionsManager : MonoBehaviour
	{
		public const string SteeringSetupPref = "SteeringSetup";

		public static SteeringOptionsManager Instance { get; private set; }

		public SteeringSetup CurrentSteeringSetup { get; private set; }

		void Awake()
		{
			Instance = this;
			// A missing pref gives 0, which is Native.
			CurrentSteeringSetup = new SteeringSetup { setupName = (SteeringSetupName)PlayerPrefs.GetInt(SteeringSetupPref, 0) };
		}

		void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}
	}
}
