/*
 * Scores how closely the player's vehicle and its trailers sit on the placement outlines, and runs
 * a parking countdown while the vehicle stays in the trigger. Entering the trigger calls
 * VisitWaypoint, which sets IsInFinishZone. From then on, Update checks speed each frame. If the
 * vehicle is slow and precise enough it counts down from the ElapsedTime of the first ready frame,
 * shows 3/2/1 and then GO! on the shared CheckPointCounter, and finally calls the base
 * VisitWaypoint. If not, it recomputes ParkingPrecision and restarts the countdown. Placement
 * outlines and the frame are cached on first use. Frame fades go through a single tracked
 * coroutine.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using ParkingGame.Cameras;
using ParkingGame.Gameplay;
using ParkingGame.Levels;
using UnityEngine;

namespace ParkingGame.Waypoints
{
	public class Checkpoint : Waypoint, IParkingPoint
	{
		/// <summary>
		/// Countdown length in seconds, compared against game ElapsedTime; it is also reset into
		/// checkpointTimeLeft on every non-ready frame.
		/// </summary>
		public float checkpointTime = 10f;

		/// <summary>
		/// Threshold for ParkingPrecision, which CalculatePrecisionMultiplayer clamps to the range
		/// 0 to 1.
		/// </summary>
		public float requiredPrecision = 0.70f;

		/// <summary>
		/// When set, the end of the countdown plays the animation on OnObjectAnimationPlayer
		/// instead of showing GO!.
		/// </summary>
		public bool isStepEnd;
		private readonly string goText = "GO!";

		public GameObject timerObj;
		private readonly string stopText = "WAIT!";
		public Vector3 textOffset = default(Vector3);

		public bool includeAngleInCalculation = false;
		private OnObjectAnimationPlayer animationPlayer;
		private GameObject timerObjectInstance;
		private bool IsBusIndicator;
		private exSpriteFont timer;

		public float checkpointTimeLeft;

		/// <summary>
		/// ElapsedTime snapshot, refreshed on every frame the vehicle is not ready, so the
		/// countdown measures only continuous ready time.
		/// </summary>
		private float checkpointTimeStart;

		/// <summary>
		/// Counts vehicle-layer colliders currently inside the trigger, so a vehicle made of
		/// several colliders fires entry once and exit only when the last one leaves.
		/// </summary>
		private int collidersCount;

		#region For precision calc

		GameObject truckPlacement;
		GameObject[] trailerPlacement;
		GameObject vehiclePlacement;

		/// <summary>
		/// Defines dynamic border around vehicle placement.
		/// </summary>
		private FrameVisual frame;

		private CheckPointCounter counter;

		private float[] distances;

		private float distance;
		private float distanceMultiplier;
		private float[] angles;
		private float alignment;
		/// <summary>
		/// Summed distance at which the distance score reaches zero; a sum of 5 scores (20 - 5) /
		/// 20 = 0.75.
		/// </summary>
		private float maxRewardedDistance = 20f;
		private float angleMultiplier;
		
		public float maxApproachAngle = 20f;

		#endregion

		/// <summary>
		/// Copy of checkpointTime taken in Start; GetTextBasedOnTime splits it into thirds to pick
		/// the digit.
		/// </summary>
		private float checkpointTimeAtStart;

		public bool IsInFinishZone { get; private set; }

		public event Action<Checkpoint> ParkingStarted;
		public event Action<Checkpoint> ShowBusIndicator;
		public event Action<Checkpoint> HideBusIndicator;

		public float RequiredPrecision { get { return requiredPrecision; } }

		public float ParkingPrecision { get; private set; }

		public bool IsInFinishZoneStopped { get; private set; }

		/// <summary>
		/// Stops the step-end animation from being triggered more than once before ResetObjectState
		/// clears it.
		/// </summary>
		private bool isStepEnded = false;

		protected override void Start()
		{
			base.Start();
			

			animationPlayer = GetComponent<OnObjectAnimationPlayer>();
			checkpointTimeLeft = checkpointTime;
			checkpointTimeAtStart = checkpointTime;

			// With the vehicle already loaded, the frame, placement and text are set up at once.
			if (GameManager.Instance.Vehicle != null)
			{
				HandleVehicleLoaded();
			}
			else
			{
				GameManager.Instance.LevelLoaded += HandleVehicleLoaded;
			}

			if (counter == null && CheckPointCounter.instance != null)
			{
				counter = CheckPointCounter.instance;
			}
		}

		private void HandleVehicleLoaded()
		{
			// Unsubscribes first, so this runs only for the first LevelLoaded event after Start.
			GameManager.Instance.LevelLoaded -= HandleVehicleLoaded;

			frame = GetComponentInChildren<FrameVisual>();

			GetTruckPlacement();
			SetVehiclePlacementFrameColor(0f);

			InitTextObject();
		}

		private void InitTextObject()
		{
			if (timerObj != null)
			{
				timerObjectInstance = Instantiate(timerObj);

				float boundingBoxWidth = 5f;

				if (waypointVisualInstance != null)
				{
					// The visual's depth pushes the cab-camera text ahead of the spot; with the
					// default 5 it sits 6 units forward and 3 up, plus textOffset.
					boundingBoxWidth = waypointVisualInstance.Size.z;
				}

				// The spawned timer prefab must carry its exSpriteFont on its first child.
				timer = timerObjectInstance.transform.GetChild(0).GetComponent<exSpriteFont>();
				if (timer != null)
				{
					timer.text = stopText;
				}

				var translatePosition = timerObjectInstance.AddComponent<TranslatePosition>();
				translatePosition.guiCam = Camera.main;
				translatePosition.worldCam = CameraSettingsManager.Instance.CarCamera.camera;
				translatePosition.worldTarget = transform;
				translatePosition.targetOffsetCabCam = boundingBoxWidth * 1.2f * translatePosition.worldTarget.forward +
														translatePosition.worldTarget.up * 3 + textOffset;
				translatePosition.targetOffsetOutsideCam = translatePosition.worldTarget.up * 4 + textOffset;
				translatePosition.scaleWithDistance = true;
				translatePosition.guiCamDepthOffset = 32;
			}
		}

		private void Update()
		{
			if (!GameManager.Instance.IsGameStarted || GameManager.Instance.Vehicle == null)
			{
				return;
			}

			// Only the active waypoint shows text; the others blank theirs, and the comparison
			// avoids assigning the text every frame.
			if (WaypointManager.Instance.ActiveWaypoint != this)
			{
				if (timer != null && timer.text != string.Empty)
				{
					timer.text = string.Empty;
				}
			}
			else if (IsInFinishZone)
			{
				CalculateEndZone();

				// EndZone needs both a stopped vehicle and enough precision.
				if (EndZone() && checkpointTimeLeft <= checkpointTime)
				{
					// Example: checkpointTime 10, start 100, ElapsedTime 104 gives 6 seconds left.
					checkpointTimeLeft = checkpointTime - (GameManager.Instance.ElapsedTime - checkpointTimeStart);

					if (CheckPointCounter.instance != null && timer != null)
					{
						// With checkpointTimeAtStart 10, 6 seconds left is below 6.67 and at least 3.33,
						// so the digit is "2".
						string nextTxt = GetTextBasedOnTime(checkpointTimeAtStart);
						timer.text = string.Empty;
						// Text and colour are pushed to the counter only when the digit changes,
						// so SetMessage for GO! is not restarted every frame.
						if (counter.GetText() != nextTxt)
						{
							counter.SetText(nextTxt);
							SetColorOnCheckpointCounter(nextTxt);
						}

						if (!counter.GetFontActive())
						{
							counter.SetFontActive(true);
						}
					}

					// Disabling the component stops further Update calls. base.VisitWaypoint
					// is called directly, skipping this class's override, which only sets the
					// finish-zone state.
					if (checkpointTimeLeft <= 0f && !isStepEnded)
					{
						if (isStepEnd)
						{
							Debug.Log("next step");
							if (animationPlayer != null)
								animationPlayer.CallAnimation();
							else
								Debug.LogError("ERROR: Used animation checkpoint on object without animation caller, ending level.");
							
							isStepEnded = true;
							if (timer != null)
								timer.text = string.Empty;
						}
						else if (counter != null)
						{
							counter.SetText(goText);
							SetColorOnCheckpointCounter(goText);
						}
						SetVehiclePlacementFrameColor(0f);
						enabled = false;
						base.VisitWaypoint();
					}

					if (!IsBusIndicator)
					{
						OnShowBusIndicator();
						IsBusIndicator = true;
					}
				}
				else
				{
					// Precision is recomputed only on this branch, so while counting down the
					// value from the last non-ready frame is kept and only speed can interrupt.
					CalculateParkingPrecision();

					if (timer != null)
					{
						if (counter != null && counter.GetText() != string.Empty)
							counter.SetText(string.Empty);
						// alignment is the truck angle plus the average trailer angle in degrees;
						// it is only updated when includeAngleInCalculation is set.
						if (alignment < 90)
						{
							timer.text = stopText;
						}
						else
						{
							timer.text = "TURN AROUND!";
						}
					}

					if (IsBusIndicator)
					{
						OnHideBusIndicator();
						IsBusIndicator = false;
					}
					if (counter != null && counter.GetFontActive())
					{
						counter.SetFontActive(false);
					}

					// Restarting the countdown here means any frame that is not ready sends it
					// back to the full checkpointTime.
					checkpointTimeStart = GameManager.Instance.ElapsedTime;
					checkpointTimeLeft = checkpointTime;
				}
			}
			else
			{
				if (timer != null)
				{
					timer.text = stopText;
				}
			}
		}

		/// <summary>
		/// Maps the time left to a countdown label by thirds of totalTime. For totalTime = 9: 6 or
		/// more gives "3", 3 up to 6 gives "2", below 3 gives "1", and 0 or less gives "GO!".
		/// </summary>
		public string GetTextBasedOnTime(float totalTime)
		{
			if (checkpointTimeLeft > 0f)
			{
				if (checkpointTimeLeft >= ((2f * totalTime) / 3))
				{
					return "3";
				}
				else if (checkpointTimeLeft < ((2f * totalTime) / 3) && checkpointTimeLeft >= (totalTime / 3))
				{
					return "2";
				}
				else if (checkpointTimeLeft < (totalTime / 3))
				{
					return "1";
				}
				else if (checkpointTimeLeft <= 0f)
				{
					return "GO!";
				}
				else
				{
					return string.Empty;
				}
			}
			else
			{
				return "GO!";
			}
		}

		/// <summary>
		/// Colours run red, yellow, green as the count falls; GO! is sent as a 2-second message
		/// rather than a plain colour.
		/// </summary>
		public void SetColorOnCheckpointCounter(string text)
		{
			switch (text)
			{
				case "1":
					counter.SetColor(Color.green);
					break;
				case "2":
					counter.SetColor(Color.yellow);
					break;
				case "3":
					counter.SetColor(Color.red);
					break;
				case "GO!":
					counter.SetMessage(Color.green, goText, 2f);
					break;
				case "STOP!":
					counter.SetColor(Color.red);
					break;
			}
		}

		/// <summary>
		/// Only the first vehicle collider re-enables Update and starts parking; later colliders
		/// only raise the count.
		/// </summary>
		public override void OnTriggerEnter(Collider collider)
		{
			if (collider.gameObject.layer == vehicleLayer)
			{
				if (collidersCount == 0)
				{
					enabled = true;
					VisitWaypoint();
				}
				collidersCount++;
			}
		}

		/// <summary>
		/// When the last collider leaves, IsInFinishZone is cleared and Update falls back to
		/// showing the wait text.
		/// </summary>
		public void OnTriggerExit(Collider collider)
		{
			if (collider.gameObject.layer == vehicleLayer)
			{
				collidersCount = Mathf.Max(collidersCount - 1, 0);
				if (collidersCount == 0)
				{
					IsInFinishZone = false;
				}
				if (timer != null && timer.text == goText)
				{
					timer.text = string.Empty;
				}
				if (counter != null && counter.GetText() != goText)
				{
					counter.SetFontActive(false);
				}

				if (IsVisited)
				{
					SetVehiclePlacementFrameColor(0f);
				}
			}
		}

		/// <summary>
		/// The timer object is spawned unparented, so it is destroyed explicitly here. The
		/// unsubscribe covers a level that never finished loading.
		/// </summary>
		protected override void OnDestroy()
		{
			timer = null;
			if (timerObjectInstance != null)
			{
				Destroy(timerObjectInstance);
			}
			base.OnDestroy();
			
			if (GameManager.Instance != null)
			{
				GameManager.Instance.LevelLoaded -= HandleVehicleLoaded;
			}
		}

		/// <summary>
		/// The casts require the stored values to be a float, float, bool and a three-element
		/// float[]; textOffset is optional and keeps its previous value when absent.
		/// </summary>
		protected override void ElementParametersLoaded()
		{
			base.ElementParametersLoaded();
			if (elementParameters == null)
			{
				return;
			}
			checkpointTime = (float)elementParameters["checkpointTime"];
			requiredPrecision = (float)elementParameters["requiredPrecision"];
			isStepEnd = (bool)elementParameters["isStepEnd"];
			object result;
			if (elementParameters.TryGetValue("textOffset", out result))
			{
				float[] preVector = (float[])result;
				textOffset.x = preVector[0];
				textOffset.y = preVector[1];
				textOffset.z = preVector[2];
			}
		}

		protected override void ElementParametersSaving()
		{
			base.ElementParametersSaving();
			if (elementParameters == null)
			{
				elementParameters = new Dictionary<object, object>();
			}
			elementParameters["checkpointTime"] = checkpointTime;
			elementParameters["requiredPrecision"] = requiredPrecision;
			elementParameters["isStepEnd"] = isStepEnd;
			// Stored as a float array in x, y, z order, matching what ElementParametersLoaded
			// reads back.
			float[] textOffsetArray = { textOffset.x, textOffset.y, textOffset.z };
			elementParameters["textOffset"] = textOffsetArray;
		}

		/// <summary>
		/// Returns the checkpoint to its pre-entry state: no colliders counted, countdown full,
		/// step-end allowed again, Update disabled until the next trigger entry.
		/// </summary>
		public override void ResetObjectState()
		{
			base.ResetObjectState();
			if (timer != null)
			{
				timer.text = string.Empty;
			}
			SetVehiclePlacementFrameColor(0f);

			collidersCount = 0;
			IsBusIndicator = false;
			enabled = false;
			IsInFinishZone = false;
			checkpointTimeLeft = checkpointTime;
			isStepEnded = false;
		}

		public override void SetActive(float visibility)
		{
			// vehiclePlacement is only set once GetTruckPlacement has run, so before that this
			// call does nothing.
			if (waypointVisualInstance && vehiclePlacement)
			{
				if (visibility == 0f)
				{
					this.enabled = false;
					waypointVisualInstance.Enabled = false;

					truckPlacement.SetActive(false);
					SetVehiclePlacementFrameColor(0f);
				}
				else
				{
					if (waypointVisualInstance)
					{
						if (!waypointVisualInstance.Enabled)
						{
							waypointVisualInstance.Enabled = true;
						}

						waypointVisualInstance.Visibility = visibility;
					}

					truckPlacement.SetActive(true);
					SetVehiclePlacementFrameColor(1f);
				}
			}
		}

		/// <summary>
		/// The visible, active checkpoint fades to translucent green; otherwise the frame fades to
		/// its default colour with alpha scaled by visibility, where 0 hides it.
		/// </summary>
		private void SetVehiclePlacementFrameColor(float visibility)
		{
			if (frame == null)
			{
				return;
			}

			// Only one fade may run at a time; starting a new one cancels the old one, and the new
			// fade starts from whatever colour the frame has reached.
			if (activeCoroutine != null)
			{
				StopCoroutine(activeCoroutine);
				activeCoroutine = null;
			}

			if (visibility == 1f && WaypointManager.Instance.ActiveWaypoint == this)
			{
				activeCoroutine = ColorChangeCourutine(new Color(0f, 1f, 0f, 0.75f), 0.5f);
				StartCoroutine(activeCoroutine);
			}
			else
			{
				Color color = frame.defaultColor;
				color.a *= visibility;

				activeCoroutine = ColorChangeCourutine(color, 0.5f);
				StartCoroutine(activeCoroutine);
			}
		}

		private IEnumerator activeCoroutine;
		/// <summary>
		/// Uses real time, so the fade also advances while Time.timeScale is zero. The last step
		/// can overshoot animationTime, but Lerp clamps t to 1, so the fade ends exactly on the
		/// target.
		/// </summary>
		private IEnumerator ColorChangeCourutine(Color targetColor, float animationTime)
		{
			float startTime = Time.realtimeSinceStartup;
			float elapsedTime = 0f;

			Color startColor = frame.Color;

			while (elapsedTime < animationTime)
			{
				elapsedTime = (Time.realtimeSinceStartup - startTime);

				frame.Visibility = Mathf.Lerp(startColor.a, targetColor.a, (elapsedTime / animationTime));
				frame.Color = Color.Lerp(startColor, targetColor, (elapsedTime / animationTime));

				yield return new WaitForEndOfFrame();
			}

			activeCoroutine = null;
		}

		public override void VisitWaypoint()
		{
			Debug.Log("VISIT WAYPOINT " + IsVisited);
			// Only the active, unvisited checkpoint starts parking; while paused the remaining
			// time is left unchanged.
			if (!IsVisited && WaypointManager.Instance.ActiveWaypoint == this)
			{
				IsInFinishZone = true;

				if (!GameManager.Instance.IsPaused)
				{
					checkpointTimeLeft = checkpointTime;
				}

				OnParkingStarted();
			}
		}

		protected override void SetupVisual()
		{
			if (Application.isPlaying)
			{
				GameObject prefab = Resources.Load(waypointVisualPath) as GameObject;

				prefab = Instantiate(prefab);
				waypointVisualInstance = prefab.GetComponent<WaypointVisual>();

				// The checkpoint's collider must be a BoxCollider, or this cast throws.
				BoxCollider collider = (BoxCollider)GetComponent<Collider>();

				Vector3 dimensions = GameManager.Instance.VehicleSize.totalBounds.size;

				waypointVisualInstance.Size = dimensions;
				dimensions.y = collider.size.y;
				// The vehicle's total bounds give the trigger's world size; x and z are divided by
				// local scale so the scaled box matches, while its height is kept.
				dimensions.x = dimensions.x / transform.localScale.x;
				dimensions.z = dimensions.z / transform.localScale.z;
				collider.size = dimensions;
				waypointVisualInstance.Position = transform.position;
				waypointVisualInstance.transform.localRotation = transform.localRotation;

				waypointVisualInstance.Enabled = false;

				waypointVisualInstance.transform.parent = transform;
			}
		}

		private void CalculateEndZone()
		{
			// Below 2.25 in the units of Vehicle.Velocity counts as stopped.
			IsInFinishZoneStopped = GameManager.Instance.Vehicle.Velocity < 2.25f;
		}

		private void CalculateParkingPrecision()
		{
			ParkingPrecision = CalculatePrecisionMultiplayer();
		}

		private bool EndZone()
		{
			return IsInFinishZoneStopped && ParkingPrecision >= requiredPrecision;
		}

		/// <summary>
		/// Example: truck 2 and trailer average 3 sum to 5, scoring 0.75. With angles summing 10
		/// and maxApproachAngle 20, the angle score is 0.5 + 0.05 = 0.55, and the result is (0.75 +
		/// 0.75 × 0.55) / 2 ≈ 0.58.
		/// </summary>
		public float CalculatePrecisionMultiplayer()
		{
			distances = CalculateDistances(GetTruckPlacement(), GetTrailerPlacement());

			distance = distances.Sum();
			distanceMultiplier = Mathf.Clamp01((maxRewardedDistance - distance) / maxRewardedDistance);

			if (!includeAngleInCalculation)
				return distanceMultiplier;
			
			
			angles = CalculateAngles(GetTruckPlacement(), GetTrailerPlacement());

			alignment = angles.Sum();
			
			angleMultiplier = Mathf.Clamp01(((maxApproachAngle - alignment) / maxApproachAngle) + 0.05f);

			return (distanceMultiplier + (angleMultiplier * distanceMultiplier)) / 2;
		}

		private float[] CalculateAngles(GameObject truckPlacement, GameObject[] trailerPlacement)
		{
			float truckAngle = 0f;
			float trailerAngle = 0f;

			if (GameManager.Instance.Vehicle != null)
			{
				truckAngle = Vector3.Angle(GameManager.Instance.Vehicle.transform.forward, truckPlacement.transform.forward);
			}

			if (GameManager.Instance.Trailers != null)
			{
				float combinedTrailersAngle = 0f;

				for (int i = 0; i < GameManager.Instance.Trailers.Length; i++)
				{
					// Trailer i is matched to outline i, so trailerOutlines needs at least as many
					// entries as there are trailers.
					combinedTrailersAngle += Vector3.Angle(GameManager.Instance.Trailers[i].transform.forward, trailerPlacement[i].transform.forward);
				}

				trailerAngle = combinedTrailersAngle / GameManager.Instance.Trailers.Length;
			}

			return new float[] { truckAngle, trailerAngle };
		}


		public float[] CalculateDistances()
		{
			return CalculateDistances(GetTruckPlacement(), GetTrailerPlacement());
		}

		/// <summary>
		/// Cached on first call; the same VehicleVisualPlacement supplies the truck outline and
		/// vehiclePlacement.
		/// </summary>
		private GameObject[] GetTrailerPlacement()
		{
			if (trailerPlacement == null)
			{
				trailerPlacement = transform.GetComponent<VehicleVisualPlacement>().trailerOutlines;
			}

			return trailerPlacement;
		}

		private GameObject GetTruckPlacement()
		{
			if (truckPlacement == null)
			{
				var vehicleVisualPlacement = transform.GetComponent<VehicleVisualPlacement>();

				truckPlacement = vehicleVisualPlacement.cabOutline;
				vehiclePlacement = vehicleVisualPlacement.vehiclePlacement;
			}

			return truckPlacement;
		}

		private float[] CalculateDistances(GameObject truckPlacement, GameObject[] trailerPlacement)
		{
			float truckDistance = 0f;
			float trailerDistance = 0f;

			var vehiclePos = GameManager.Instance.Vehicle.transform.position;
			// Heights are zeroed so only the ground-plane offset counts towards precision.
			vehiclePos.y = 0;

			var truckPlacementPos = truckPlacement.transform.position;
			truckPlacementPos.y = 0;

			if (GameManager.Instance.Vehicle != null)
			{
				truckDistance = Vector3.Distance(vehiclePos, truckPlacementPos);
			}

			if (GameManager.Instance.Trailers != null)
			{
				float combinedTrailersDistance = 0f;

				for (int i = 0; i < GameManager.Instance.Trailers.Length; i++)
				{
					var trailerPos = GameManager.Instance.Trailers[i].transform.position;

					var trailerPlacementPos = trailerPlacement[i].transform.position;

					trailerPos.y = 0;
					trailerPlacementPos.y = 0;

					combinedTrailersDistance += Vector3.Distance(trailerPos, trailerPlacementPos);
				}

				// Trailers are averaged, so one trailer or several weigh the same as the truck.
				trailerDistance = combinedTrailersDistance / GameManager.Instance.Trailers.Length;
			}

			return new float[] { truckDistance, trailerDistance };
		}

		/// <summary>
		/// Raisers for the events; each checks for subscribers so that an event with none is not
		/// invoked as null.
		/// </summary>
		private void OnParkingStarted()
		{
			if (ParkingStarted != null)
			{
				ParkingStarted(this);
			}
		}

		private void OnShowBusIndicator()
		{
			if (ShowBusIndicator != null)
			{
				ShowBusIndicator(this);
			}
		}

		private void OnHideBusIndicator()
		{
			if (HideBusIndicator != null)
			{
				HideBusIndicator(this);
			}
		}
	}
}
