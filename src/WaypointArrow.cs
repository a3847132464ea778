/*
 * Keeps a pool of arrow models that ride with the player vehicle and point at the active waypoint
 * or finish and at points of interest. On each level load the offset entry for the level's vehicle
 * type is chosen. Existing arrows are then reused front to back for the new targets, and any left
 * over are destroyed. LateUpdate moves each unvisited arrow to the vehicle, turns it toward its
 * target on the horizontal plane with a camera-driven pitch, and fades its color. Visit events
 * retarget or hide single arrows, and the end-game animation hides them all.
 */
using ParkingGame.Cameras;
using ParkingGame.Gameplay;
using ParkingGame.Waypoints;
using Settings;
using System.Collections.Generic;
using UnityEngine;

public class WaypointArrow : MonoBehaviour 
{
	[System.Serializable]
	public class ArrowTarget
	{
		public Transform modelTransform;
		public Renderer modelRenderer;
		public Vector3 targetPosition;
		public Color arrowColor;
		public bool isVisited;
	}

	[System.Serializable]
	public struct ArrowOffset
	{
		public VehicleType car;
		public Vector3 offset;
		public float arrowPitch;
		public bool disableArrows;
		public bool disableWaypointArrow;
		public bool disablePOIArrows;
		public bool disableFinishArrow;
	}

	public GameObject gameplayArrowPrefab;

	[Tooltip("Color of arrows when pointing on waypoint")]
	public Color waypointArrowColor;

	[Tooltip("Color of arrows when pointing on POI")]
	public Color poiArrowColor;

	[Tooltip("Color of arrows when pointing on finish")]
	public Color finishArrowColor;

	public Transform carCameraTransform;

	[Tooltip("Whether arrows should fade when neare target (requires transparency on shader)")]
	public bool fadeArrowBeforeTarget;
	[Tooltip("How far before target arrow will fade")]
	public float fadeDistance;

	[Tooltip("Determines how fast arrows are rotated")]
	public float arrowLerpSpeed = 5f;

	[Tooltip("Distance from target when arrow is at max scale")]
	public float minScalingDistance;

	[Tooltip("List of offsets for specific car. If specific car is not included then position and roataion offsets are set to 0")]
	public List<ArrowOffset> arrowOffsets = new List<ArrowOffset>();

	[Tooltip("Detarmines whether arrow pitching target is vehicle or arrow (does arrow pitch change depending on camera position according to car or arrow)")]
	public bool targetVehicleForArrowPitching;

	[Tooltip("Detarmines whether position and rotation offset should be applied in the world space or applied in arrow's model local space")]
	public bool offsetOnModel;

	private ArrowOffset selectedArrowOffset;

	private Transform vehicle;

	// List with all arrow indexes in holder container
	private List<ArrowTarget> arrows = new List<ArrowTarget>();

	/// <summary>
	/// Index in arrows of the one arrow that follows waypoints and then the finish; -1 when there
	/// is none.
	/// </summary>
	private int waypointArrowIndex = -1;

	/// <summary>
	/// During Init, the number of old arrows not yet reused; whatever remains afterwards is how
	/// many are destroyed from the tail.
	/// </summary>
	private int arrowsCount;

	/// <summary>
	/// Starts true, so LateUpdate does nothing until a level has loaded.
	/// </summary>
	private bool arrowsHidden = true;

	private bool hideFinishArrow;

	// Use this for initialization
	void Start () 
	{
		GameManager.Instance.LevelLoaded += HandleLevelLoaded;
		GameManager.Instance.EndGameAnimationStarted += HandleGameFinished;

		WaypointManager.Instance.WaypointVisited += HandleWaypointVisited;
		PointsOfInterestManager.Instance.PointOfInterestVisited += HandlePOIVisited;

		if (carCameraTransform == null)
		{
			carCameraTransform = CameraSettingsManager.Instance.CarCamera.transform;
		}
	}

	private void OnDestroy()
	{
		if(GameManager.Instance != null)
		{
			GameManager.Instance.LevelLoaded -= HandleLevelLoaded;
			GameManager.Instance.EndGameAnimationStarted -= HandleGameFinished;
		}
	}

    void HandleLevelLoaded () 
	{
        GetOffsetData();

		// The finish arrow is suppressed by the vehicle's entry or whenever points of interest are
		// available.
		hideFinishArrow = selectedArrowOffset.disableFinishArrow || PointsOfInterestManager.Instance.POIAvalable;

		Init();

		vehicle = GameManager.Instance.Vehicle.transform;

			for(int i = 0; i < arrows.Count; i++)
			{
				// Arrows snap to the vehicle's pose and scale at once, so the first rotation lerp
				// starts from there.
				arrows[i].modelTransform.position = vehicle.position;
				arrows[i].modelTransform.rotation = vehicle.rotation;
				arrows[i].modelTransform.localScale = vehicle.localScale;

				// With offsetOnModel the offset sits on the renderer child in the arrow's local
				// space; otherwise the child is reset and LateUpdate adds the offset in world
				// space.
				if(offsetOnModel)
				{
					arrows[i].modelRenderer.transform.localPosition = selectedArrowOffset.offset;
				}
				else
				{
					arrows[i].modelRenderer.transform.localPosition = Vector3.zero;
					arrows[i].modelRenderer.transform.localRotation = Quaternion.identity;
				}
			}		
	}

	void HandleGameFinished()
	{
		HideArrows(true);
	}

    void GetOffsetData()
    {
        // Only the first entry whose car matches the level's vehicle type is used.
        int index = arrowOffsets.FindIndex((x) => { return x.car == GameSettings.Instance.levelSettings.VehicleType; });

        if (index >= 0)
        {
            selectedArrowOffset = arrowOffsets[index];
        }
        else
        {
            selectedArrowOffset = new ArrowOffset();
            selectedArrowOffset.offset = Vector3.zero;
            selectedArrowOffset.arrowPitch = 0f;
            selectedArrowOffset.disableArrows = false;
            selectedArrowOffset.disableWaypointArrow = false;
            selectedArrowOffset.disablePOIArrows = false;
            selectedArrowOffset.disableFinishArrow = false;
        }

        // When arrows are disabled, Init reuses nothing, so its cleanup destroys every old arrow.
        arrowsHidden = selectedArrowOffset.disableArrows;
    }

	void Init()
	{
		arrowsCount = arrows.Count;

		if(!arrowsHidden)
		{
			if(selectedArrowOffset.disableWaypointArrow == false)
			{
				if(WaypointManager.Instance.Count > 0)
				{
					// The waypoint arrow aims at the first waypoint, falls back to the finish when
					// there are no waypoints, and is left out when the finish is hidden too.
					waypointArrowIndex = arrows.IndexOf(TryReuseArrow(WaypointManager.Instance.Waypoints[0].transform.position, waypointArrowColor));
				}
				else if(hideFinishArrow == false)
				{
					waypointArrowIndex = arrows.IndexOf(TryReuseArrow(GameManager.Instance.FinishMonitor.transform.position, finishArrowColor));
				}
				else
				{
					waypointArrowIndex = -1;
				}
			}
			else
			{
				waypointArrowIndex = -1;
			}

			if(selectedArrowOffset.disablePOIArrows == false)
			{
				PointOfInterest[] poi = PointsOfInterestManager.Instance.GetAllPoints();

				for(int i = 0; i < poi.Length; i++)
				{
					TryReuseArrow(poi[i].transform.position, poiArrowColor);
				}
			}
		}


		// Destroy unused arrows
		if(arrowsCount > 0)
		{
			// Removal works from the end because TryReuseArrow hands out old arrows from the
			// front. For example, 5 old arrows and 3 targets leave arrowsCount at 2, so entries 4
			// and 3 are destroyed.
			for(int i = arrowsCount - 1; i >= 0; i--)
			{
				int lastIndex = arrows.Count - 1;

				ArrowTarget target = arrows[lastIndex];
				Destroy(target.modelTransform.gameObject);

				arrows.RemoveAt(lastIndex);
			}
		}

		HideArrows(false);
	}

	ArrowTarget TryReuseArrow(Vector3 target, Color color)
	{
		ArrowTarget at;

		if(arrowsCount > 0)
		{
			// Get index
			int index = arrows.Count - arrowsCount;
			at = arrows[index];

			//Decrease arrow counter
			arrowsCount--;
		}
		else
		{
			// Create new arrow
			GameObject obj = Instantiate(gameplayArrowPrefab, Vector3.zero, Quaternion.identity, transform);

			at = new ArrowTarget();
			at.modelTransform = obj.transform;

			at.modelRenderer = obj.GetComponentInChildren<Renderer>();

			arrows.Add(at);

		}
			// A reused or new arrow is reset to unvisited and recolored at once, so it appears
			// fully opaque in its new color.
			at.isVisited = false;
			at.arrowColor = color;
			at.modelRenderer.material.color = color;
		at.targetPosition = target;
		return at;
	}


	/// <summary>
	/// Only renderers are toggled, and the flag also stops LateUpdate from moving the arrows.
	/// </summary>
	void HideArrows(bool hide)
	{
		arrowsHidden = hide;

		for(int i = 0; i < arrows.Count; i++)
		{
			arrows[i].modelRenderer.enabled = !hide;
		}
	}

	// Update is called once per frame
	void LateUpdate () 
	{
		if(!arrowsHidden && arrows.Count > 0)
		{
			if(vehicle != null)
			{
				if(carCameraTransform != null)
				{
					// Both lerps use the fixed physics step as their per-frame factor; with a 0.02
					// s step, the color covers 5% of the remaining gap each frame.
					float deltaTime = Time.fixedDeltaTime;

					for(int i = 0; i < arrows.Count; i++)
					{
						if(arrows[i].isVisited == false)
						{
							Color color = arrows[i].arrowColor;

							// Within fadeDistance of the vehicle the target alpha becomes zero, so
							// the arrow fades out gradually.
							if (Vector3.Distance(arrows[i].targetPosition, vehicle.position) < fadeDistance)
							{
								color.a = 0f;
							}

							Color iColor = Color.Lerp(arrows[i].modelRenderer.material.color, color, deltaTime * 2.5f);

							arrows[i].modelRenderer.material.color = iColor;
						}
						else
						{
							// Visited arrows turn fully transparent at once but stay in the list,
							// so they can be retargeted later.
							arrows[i].modelRenderer.material.color = Color.clear;
						}
					}

					Vector3 newPosition;

					if(offsetOnModel)
					{
						newPosition = vehicle.position;
					}
					else
					{
						// The offset is rotated into the vehicle's frame, so (0, 2, 0) stays 2
						// units along the vehicle's up axis however it turns.
						newPosition = vehicle.position + vehicle.rotation * selectedArrowOffset.offset;
					}

					for(int i = 0; i < arrows.Count; i++)
					{
						if(arrows[i].isVisited == false)
						{
							Quaternion newRotation = CalculateRotation(arrows[i].targetPosition, vehicle.position);

							// t is the cosine between the chosen direction and the camera's
							// forward, from -1 to 1. With arrowPitch 30, a camera facing the same
							// way tilts the arrow 30 degrees, and a side view gives 0.
							float t = Vector3.Dot(targetVehicleForArrowPitching ? vehicle.forward.normalized : -arrows[i].modelTransform.forward.normalized, carCameraTransform.forward.normalized);
                            if(offsetOnModel)
                            {
                                arrows[i].modelRenderer.transform.localRotation =
                                    Quaternion.Euler(t * selectedArrowOffset.arrowPitch, 0f, 0f);
                            }
                            else
                            {
                                newRotation *= Quaternion.Euler(t * selectedArrowOffset.arrowPitch, 0f, 0f);
                            }

							arrows[i].modelTransform.position = newPosition;
							arrows[i].modelTransform.rotation = Quaternion.Lerp(arrows[i].modelTransform.rotation, newRotation, deltaTime * arrowLerpSpeed);
						}
					}
				}
			}
		}
	}

	void HandleWaypointVisited(Waypoint waypoint, bool isVisited)
	{
		if (waypointArrowIndex >= 0)
		{
			// After the last waypoint the same arrow is retargeted to the finish; if the finish is
			// hidden or missing, the event's flag decides whether it is hidden.
			if (WaypointManager.Instance.VisitedAll)
			{
				if(hideFinishArrow == false)
				{
					if(GameManager.Instance.FinishMonitor != null)
					{
						arrows[waypointArrowIndex].targetPosition = GameManager.Instance.FinishMonitor.transform.position;
						arrows[waypointArrowIndex].arrowColor = finishArrowColor;
						arrows[waypointArrowIndex].isVisited = false;
					}
					else
					{
						arrows[waypointArrowIndex].isVisited = isVisited;
					}
				}
				else
				{
					arrows[waypointArrowIndex].isVisited = isVisited;
				}
			}
			else
			{
				// Otherwise the arrow moves on to the active waypoint and shows again in the
				// waypoint color.
				arrows[waypointArrowIndex].targetPosition = WaypointManager.Instance.ActiveWaypoint.transform.position;

				arrows[waypointArrowIndex].arrowColor = waypointArrowColor;

				arrows[waypointArrowIndex].isVisited = false;
			}
		}
	}

	void HandlePOIVisited(PointOfInterest poi)
	{
		// Arrows are matched by exact equality of stored target and POI position, so the first
		// arrow at that spot is updated.
		int index = arrows.FindIndex((x) => { return x.targetPosition == poi.transform.position; });

		if(index >= 0)
		{
			arrows[index].isVisited = poi.IsVisited;
		}
	}

	Quaternion CalculateRotation(Vector3 from, Vector3 to)
	{
		// Direction runs from the vehicle to the target, and zeroing the x Euler angle removes
		// pitch. A target at (0, 5, 10) from the origin would tilt upward, but after zeroing the
		// arrow points straight along +z.
		Quaternion calculatedRotation = Quaternion.LookRotation(from - to);

		Vector3 rotation = calculatedRotation.eulerAngles;
		rotation.x = 0;

		calculatedRotation.eulerAngles = rotation;

		return calculatedRotation;
	}
}
