/*
 * Ends a parking level when the vehicle, and its trailers as configured, are inside the end
 * trigger zone, have visited every waypoint, approach at the correct angle, have stopped and are
 * parked precisely enough. Trigger enter and exit events from the vehicle and trailers keep
 * in-zone state. Each frame, Update turns that state into IsInFinishZone, the stopped flag and
 * ParkingPrecision before the base class checks CanEndGame. Precision combines horizontal distance
 * and angle to the tagged placement objects, and the required value is lower for the first ten
 * levels.
 */
using ParkingGame.Gameplay;
using ParkingGame.Waypoints;
using System.Linq;
using UnityEngine;

namespace ParkingGame.Levels
{
	public class PreciseParkingFinish : GameFinishMonitor, IParkingPoint
	{
		public float maxRewardedDistance = 5f;

		public bool includeAngleInCalculation = true;

		public float maxApproachAngle = 30f;

		public bool requireAllPartsInEndZone = true;

		private bool isCarInEndZone;

		private int trailersInEndZone;

		private GameObject truckPlacement;

		private GameObject[] trailerPlacement;

		private float[] distances;

		private float distance;

		private float distanceMultiplier;

		private float[] angles;

		private float alignment;

		private float angleMultiplier;

		public float ParkingPrecision
		{
			get;
			private set;
		}

		public float RequiredPrecision
		{
			get;
			private set;
		}

		public bool InInFinishZoneStopped
		{
			get;
			private set;
		}

		public bool IsInFinishZone
		{
			get;
			private set;
		}

		protected override void Awake()
		{
			if (Application.isPlaying)
			{
				base.Awake();
				InitSettings();
			}
		}

		/// <summary>
		/// CalculateCanEndGame runs before CalculateIsInEndZone, so the stopped flag uses the
		/// previous frame's IsInFinishZone. Precision keeps its last value until the game starts.
		/// </summary>
		protected override void Update()
		{
			if (Application.isPlaying)
			{
				CalculateCanEndGame();
				CalculateIsInEndZone();
				if (GameManager.Instance.IsGameStarted)
				{
					CalculateParkingPrecision();
				}
				base.Update();
			}
		}

		protected override bool CanEndGame()
		{
			return InInFinishZoneStopped && ParkingPrecision >= RequiredPrecision;
		}

		/// <summary>
		/// Stops the vehicle's engine after the FinishGame event has been raised.
		/// </summary>
		protected override void EndGame()
		{
			base.EndGame();
			GameManager.Instance.Vehicle.StopEngine();
		}

		public override void ResetObjectState()
		{
			Debug.Log("resetojbectstate");
			base.ResetObjectState();
			InitSettings();
		}

		private void InitSettings()
		{
			isCarInEndZone = false;
			trailersInEndZone = 0;
			SetRequiredParkingPrecision();
			InitCarSettings();
		}

		/// <summary>
		/// Required precision is 0.7, lowered by up to 0.1 for levels below 10: level 0 needs 0.6,
		/// level 5 needs 0.7 - 0.5 * 0.1 = 0.65, and level 10 onward needs 0.7.
		/// </summary>
		private void SetRequiredParkingPrecision()
		{
			RequiredPrecision = 0.7f;
			if (GameManager.Instance.LevelIndex < 10)
			{
				RequiredPrecision -= (1f - GameManager.Instance.LevelIndex / 10f) * 0.1f;
			}
		}

		private void CalculateIsInEndZone()
		{
			if (GameManager.Instance.Vehicle == null)
			{
				IsInFinishZone = false;
			}
			else
			{
				IsInFinishZone = (IsVehicleInEndZone() && GameManager.Instance.Vehicle.CorrectApproachAngle && WaypointManager.Instance.VisitedAll);
			}
		}

		/// <summary>
		/// With requireAllPartsInEndZone, the vehicle must be in the zone and, if there are
		/// trailers, the entered-trailer count must equal the trailer count. Otherwise the vehicle
		/// alone, or at least one trailer, is enough.
		/// </summary>
		private bool IsVehicleInEndZone()
		{
			if (requireAllPartsInEndZone)
			{
				if (isCarInEndZone)
				{
					if (GameManager.Instance.Trailers != null)
					{
						return trailersInEndZone == GameManager.Instance.Trailers.Length;
					}
					return true;
				}
				return false;
			}
			if (!isCarInEndZone)
			{
				if (GameManager.Instance.Trailers != null)
				{
					return trailersInEndZone > 0;
				}
				return false;
			}
			return true;
		}

		private void CalculateCanEndGame()
		{
			if (GameManager.Instance.Vehicle == null)
			{
				InInFinishZoneStopped = false;
			}
			else
			{
				// The vehicle counts as stopped when its velocity is below 0.22.
				InInFinishZoneStopped = (IsInFinishZone && GameManager.Instance.Vehicle.Velocity < 0.22f);
			}
		}

		private void CalculateParkingPrecision()
		{
			if (IsInFinishZone)
			{
				ParkingPrecision = CalculatePrecisionMultiplayer();
			}
			else
			{
				ParkingPrecision = 0f;
			}
		}

		/// <summary>
		/// Distance is the truck's flat distance plus the mean trailer distance, and alignment is
		/// the truck angle plus the mean trailer angle. The angle term can scale at most half the
		/// score. For example, with distance 1 and alignment 6, distanceMultiplier is (5 - 1) / 5 =
		/// 0.8, angleMultiplier is 24 / 30 + 0.05 = 0.85, and the result is (0.8 + 0.68) / 2 =
		/// 0.74.
		/// </summary>
		public float CalculatePrecisionMultiplayer()
		{
			distances = CalculateDistances(GetTruckPlacement(), GetTrailerPlacement());
			distance = distances.Sum();
			distanceMultiplier = Mathf.Clamp01((maxRewardedDistance - distance) / maxRewardedDistance);
			if (!includeAngleInCalculation)
			{
				return distanceMultiplier;
			}
			angles = CalculateAngles(GetTruckPlacement(), GetTrailerPlacement());
			alignment = angles.Sum();
			angleMultiplier = Mathf.Clamp01((maxApproachAngle - alignment) / maxApproachAngle + 0.05f);
			return (distanceMultiplier + angleMultiplier * distanceMultiplier) / 2f;
		}

		private float[] CalculateAngles(GameObject truckPlacement, GameObject[] trailerPlacement)
		{
			float[] result = new float[2];
			if (GameManager.Instance.Vehicle != null)
			{
				result[0] = Vector3.Angle(GameManager.Instance.Vehicle.transform.forward, truckPlacement.transform.forward);
			}
			if (GameManager.Instance.Trailers != null)
			{
				float combinedTrailersAngle = 0f;
				for (int i = 0; i < GameManager.Instance.Trailers.Length; i++)
				{
					combinedTrailersAngle += Vector3.Angle(GameManager.Instance.Trailers[i].transform.forward, trailerPlacement[i].transform.forward);
				}
				result[1] = combinedTrailersAngle / GameManager.Instance.Trailers.Length;
			}
			return result;
		}

		public float[] CalculateDistances()
		{
			return CalculateDistances(GetTruckPlacement(), GetTrailerPlacement());
		}

		/// <summary>
		/// Placements are found once and sorted by name, so trailer i is always matched with the
		/// i-th placement in name order. There must be at least as many placements as trailers.
		/// </summary>
		private GameObject[] GetTrailerPlacement()
		{
			if (trailerPlacement == null)
			{
				trailerPlacement = GameObject.FindGameObjectsWithTag("TrailerPlacement");
				trailerPlacement = (from x in trailerPlacement
				orderby x.name
				select x).ToArray();
			}
			return trailerPlacement;
		}

		private GameObject GetTruckPlacement()
		{
			if (truckPlacement == null)
			{
				truckPlacement = GameObject.FindWithTag("TruckPlacement");
			}
			return truckPlacement;
		}

		/// <summary>
		/// Heights are zeroed, so only ground-plane distance counts. Slot 1 holds the mean trailer
		/// distance and stays 0 when there are no trailers.
		/// </summary>
		private float[] CalculateDistances(GameObject truckPlacement, GameObject[] trailerPlacement)
		{
			float[] result = new float[2];
			Vector3 vehiclePos = GameManager.Instance.Vehicle.transform.position;
			vehiclePos.y = 0f;
			Vector3 truckPlacementPos = truckPlacement.transform.position;
			truckPlacementPos.y = 0f;
			if (GameManager.Instance.Vehicle != null)
			{
				result[0] = Vector3.Distance(vehiclePos, truckPlacementPos);
			}
			if (GameManager.Instance.Trailers != null)
			{
				float combinedTrailersDistance = 0f;
				for (int i = 0; i < GameManager.Instance.Trailers.Length; i++)
				{
					Vector3 trailerPos = GameManager.Instance.Trailers[i].transform.position;
					Vector3 trailerPlacementPos = trailerPlacement[i].transform.position;
					trailerPos.y = 0f;
					trailerPlacementPos.y = 0f;
					combinedTrailersDistance += Vector3.Distance(trailerPos, trailerPlacementPos);
				}
				result[1] = combinedTrailersDistance / GameManager.Instance.Trailers.Length;
			}
			return result;
		}

		/// <summary>
		/// If the vehicle is not loaded yet, waits for VehicleLoaded once and then hooks up the
		/// trigger events.
		/// </summary>
		private void InitCarSettings()
		{
			if (GameManager.Instance.Vehicle != null)
			{
				InitCarEvents();
				return;
			}
			GameManager.Instance.VehicleLoaded += HandleVehicleLoaded;
		}

		private void HandleVehicleLoaded()
		{
			GameManager.Instance.VehicleLoaded -= HandleVehicleLoaded;
			InitCarEvents();
		}

		private void InitCarEvents()
		{
			GameManager.Instance.Vehicle.EndGameTriggerEntered -= CarInEndZone;
			GameManager.Instance.Vehicle.EndGameTriggerExited -= CarOutOfEndZone;
			GameManager.Instance.Vehicle.EndGameTriggerEntered += CarInEndZone;
			GameManager.Instance.Vehicle.EndGameTriggerExited += CarOutOfEndZone;
			if (GameManager.Instance.Trailers != null)
			{
				for (int i = 0; i < GameManager.Instance.Trailers.Length; i++)
				{
					GameManager.Instance.Trailers[i].EndGameTriggerEntered -= TrailerInEndZone;
					GameManager.Instance.Trailers[i].EndGameTriggerExited -= TrailerOutOfEndZone;
					GameManager.Instance.Trailers[i].EndGameTriggerEntered += TrailerInEndZone;
					GameManager.Instance.Trailers[i].EndGameTriggerExited += TrailerOutOfEndZone;
				}
			}
		}

		private void CarInEndZone(Transform trigger)
		{
			isCarInEndZone = true;
		}

		private void CarOutOfEndZone(Transform trigger)
		{
			isCarInEndZone = false;
		}

		/// <summary>
		/// This is a counter, not a set of indices: each enter adds one, each exit removes one down
		/// to zero, and InitSettings resets it to zero.
		/// </summary>
		private void TrailerInEndZone(Transform trigger, int index)
		{
			trailersInEndZone++;
		}

		private void TrailerOutOfEndZone(Transform trigger, int index)
		{
			trailersInEndZone = Mathf.Max(trailersInEndZone - 1, 0);
		}
	}
}
