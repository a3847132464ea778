using ParkingGame.Gameplay;
using ParkingGame.Levels;
using UnityEngine;

namespace ParkingGame.Waypoints
{
	/// <summary>
	/// A place the vehicle must pass, in the order WaypointManager keeps. Its visual, a WaypointVisual
	/// prefab loaded from waypointVisualPath, is set up once the vehicle is loaded. Only the active
	/// waypoint is shown and counts the vehicle's entry; a visit is reported to the manager.
	/// </summary>
	public class Waypoint : LevelElement
	{
		public string waypointVisualPath = "Prefabs/WaypointVisual";

		protected int vehicleLayer;

		protected WaypointVisual waypointVisualInstance;

		public bool IsVisited { get; private set; }

		protected override void Awake()
		{
			if (Application.isPlaying)
			{
				base.Awake();
				vehicleLayer = LayerMask.NameToLayer("Vehicle");
				WaypointManager.Instance.Waypoints.Add(this);
			}
		}

		protected override void OnDestroy()
		{
			if (Application.isPlaying)
			{
				base.OnDestroy();
				if (WaypointManager.Instance != null)
				{
					WaypointManager.Instance.Waypoints.Remove(this);
				}
				if (GameManager.Instance != null)
				{
					GameManager.Instance.VehicleLoaded -= HandleVehicleLoaded;
				}
			}
		}

		/// <summary>
		/// The visual is sized from the level's vehicle, so it waits for the vehicle when there is none yet.
		/// </summary>
		protected virtual void Start()
		{
			if (GameManager.Instance.Vehicle != null)
			{
				SetupVisual();
			}
			else
			{
				GameManager.Instance.VehicleLoaded += HandleVehicleLoaded;
			}
		}

		private void HandleVehicleLoaded()
		{
			GameManager.Instance.VehicleLoaded -= HandleVehicleLoaded;
			SetupVisual();
		}

		/// <summary>
		/// The visual covers the trigger box and stays hidden until SetActive shows it.
		/// </summary>
		protected virtual void SetupVisual()
		{
			if (Application.isPlaying)
			{
				waypointVisualInstance = ((GameObject)Instantiate(Resources.Load(waypointVisualPath))).GetComponent<WaypointVisual>();
				BoxCollider trigger = GetComponent<BoxCollider>();
				waypointVisualInstance.Size = Vector3.Scale(trigger.size, transform.lossyScale);
				waypointVisualInstance.Position = transform.TransformPoint(trigger.center);
				waypointVisualInstance.transform.rotation = transform.rotation;
				waypointVisualInstance.Enabled = false;
				waypointVisualInstance.transform.parent = transform;
			}
		}

		public virtual void OnTriggerEnter(Collider collider)
		{
			if (collider.gameObject.layer == vehicleLayer && WaypointManager.Instance.ActiveWaypoint == this)
			{
				VisitWaypoint();
			}
		}

		public virtual void VisitWaypoint()
		{
			if (!IsVisited)
			{
				IsVisited = true;
				WaypointManager.Instance.OnWaypointVisited(this);
			}
		}

		/// <summary>
		/// Shows the visual at the given visibility; 0 hides it.
		/// </summary>
		public virtual void SetActive(float visibility)
		{
			waypointVisualInstance.Enabled = visibility > 0f;
			waypointVisualInstance.Visibility = visibility;
		}

		public override void ResetObjectState()
		{
			base.ResetObjectState();
			IsVisited = false;
		}
	}
}
