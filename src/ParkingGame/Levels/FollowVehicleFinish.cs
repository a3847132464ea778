/*
 * Ends a follow-the-car level. When the ghost manager loads a replay car, that car becomes the
 * followed vehicle, gets a radar marker and sets up the distance indicator. Each frame while
 * following, Update measures the distance from the player's vehicle to it and feeds the indicator
 * bar. The indicator reports bracket changes and expired warning countdowns back through events,
 * and those handlers show messages and fail the level. Success comes only when the replay ends
 * while the player is in the JustRight bracket, which sets the flag that CanEndGame returns to the
 * base class's per-frame finish check.
 */
using ValvitixGhost;
using ParkingGame.Gameplay;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ParkingGame.Levels
{
	public class FollowVehicleFinish : GameFinishMonitor
	{
		/// <summary>
		/// Chooses what leaving the safe distance bracket does: EndWhenOutOfBounds fails the level
		/// at once, while WaitWhenOutOfBounds shows a warning and starts a countdown of
		/// warningZoneTimer seconds.
		/// </summary>
		public enum GameFinishType
		{
			EndWhenOutOfBounds,
			WaitWhenOutOfBounds
		}

		public int trafficGroupID;

		/// <summary>
		/// minDistance and maxDistance are the ends of the indicator bar's range, and the two
		/// warning distances between them set the bar's colour zone boundaries in InitIndicators.
		/// </summary>
		public float minDistance = 5f;

		public float minDistanceWarning = 10f;

		public float maxDistanceWarning = 20f;

		public float maxDistance = 30f;

		public float lostVisibilityTimer = 10f;

		public float warningZoneTimer = 7.5f;

		public GameFinishType gameFinishType = GameFinishType.WaitWhenOutOfBounds;

		private string messageGotTooClose = "Too close, they spotted you!";

		private string messageGotTooFar = "Too far. They got away!!!";

		private string messageGettingTooClose = "You're getting too close";

		private string messageGettingTooFar = "You're getting too far";

		private GhostPlayer followedVehicle;

		private RendererVisibleCheck vehicleVisibilityCheck;

		/// <summary>
		/// Set only when the replay ends in the JustRight bracket, and cleared when a new ghost
		/// loads; it is the sole success condition returned by CanEndGame.
		/// </summary>
		private bool isGameOver;

		private float currentDistance;

		/// <summary>
		/// Subscriptions happen only in play mode, and the warning and countdown handlers are
		/// attached only if a FollowIndicator instance exists.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			if (Application.isPlaying)
			{
				GhostManager.Instance.GhostLoaded += HandleGhostLoaded;
				GameManager.Instance.GameFinished += HandleGameFinished;
				GameManager.Instance.GameRestart += HandleGameRestart;
				if (FollowIndicator.Instance != null)
				{
					FollowIndicator.Instance.WarningDistanceChanged += HandleWarningDistanceChanged;
					FollowIndicator.Instance.DistanceTimePassed += HandleDistanceTimePassed;
				}
			}
		}

		protected override void OnDestroy()
		{
			if (Application.isPlaying)
			{
				base.OnDestroy();
				if (GhostManager.Instance != null)
				{
					GhostManager.Instance.GhostLoaded -= HandleGhostLoaded;
				}
				if (followedVehicle != null)
				{
					followedVehicle.PlaybackEnded -= HandlePlaybackEnded;
				}
				if (FollowIndicator.Instance != null)
				{
					FollowIndicator.Instance.WarningDistanceChanged -= HandleWarningDistanceChanged;
					FollowIndicator.Instance.DistanceTimePassed -= HandleDistanceTimePassed;
				}
				if (GameManager.Instance != null)
				{
					GameManager.Instance.GameFinished -= HandleGameFinished;
					GameManager.Instance.GameRestart -= HandleGameRestart;
				}
			}
		}

		/// <summary>
		/// base.Update, which runs the finish check, is called only while a followed vehicle is
		/// held, so once ResetVehicle clears it this monitor cannot finish the level.
		/// </summary>
		protected override void Update()
		{
			if (Application.isPlaying && followedVehicle != null)
			{
				base.Update();
				if (FollowStarted())
				{
					if (!FollowIndicator.Instance.IsEnabled)
					{
						FollowIndicator.Instance.ShowIndicator();
					}
					currentDistance = Vector3.Distance(GameManager.Instance.Vehicle.transform.position, followedVehicle.transform.position);
					SetIndicator();
				}
			}
		}

		/// <summary>
		/// The first six keys are read unconditionally with unboxing casts, so each must be present
		/// and stored as the exact type ElementParametersSaving writes. warningZoneTimer and
		/// gameFinishType are optional and keep their current values when absent.
		/// </summary>
		protected override void ElementParametersLoaded()
		{
			base.ElementParametersLoaded();
			if (elementParameters != null)
			{
				trafficGroupID = (int)elementParameters["trafficGroupID"];
				minDistance = (float)elementParameters["minDistance"];
				minDistanceWarning = (float)elementParameters["minDistanceWarning"];
				maxDistance = (float)elementParameters["maxDistance"];
				maxDistanceWarning = (float)elementParameters["maxDistanceWarning"];
				lostVisibilityTimer = (float)elementParameters["lostVisibilityTimer"];
				object value = null;
				elementParameters.TryGetValue("warningZoneTimer", out value);
				if (value != null)
				{
					warningZoneTimer = (float)value;
				}
				elementParameters.TryGetValue("gameFinishType", out value);
				if (value != null)
				{
					gameFinishType = (GameFinishType)value;
				}
			}
		}

		protected override void ElementParametersSaving()
		{
			base.ElementParametersSaving();
			if (elementParameters == null)
			{
				elementParameters = new Dictionary<object, object>();
			}
			elementParameters["trafficGroupID"] = trafficGroupID;
			elementParameters["minDistance"] = minDistance;
			elementParameters["minDistanceWarning"] = minDistanceWarning;
			elementParameters["maxDistance"] = maxDistance;
			elementParameters["maxDistanceWarning"] = maxDistanceWarning;
			elementParameters["lostVisibilityTimer"] = lostVisibilityTimer;
			elementParameters["warningZoneTimer"] = warningZoneTimer;
			elementParameters["gameFinishType"] = gameFinishType;
		}

		/// <summary>
		/// Following counts as started only while a replay car is held and enabled and the game is
		/// either Playing or WaitingForPlayer.
		/// </summary>
		private bool FollowStarted()
		{
			if (followedVehicle != null && followedVehicle.enabled)
			{
				if (GameManager.Instance.GameState != GameState.Playing)
				{
					return GameManager.Instance.GameState == GameState.WaitingForPlayer;
				}
				return true;
			}
			return false;
		}

		private void HandleGhostLoaded()
		{
			// Ghost loads are ignored when the level has no GhostLevelElement or when that element
			// is recording ghost data.
			GhostLevelElement ghostLevelElement = UnityEngine.Object.FindObjectOfType(typeof(GhostLevelElement)) as GhostLevelElement;
			if (ghostLevelElement == null || ghostLevelElement.recordGhostData)
			{
				return;
			}
			isGameOver = false;
			if (GhostManager.Instance.ghostCar != null)
			{
				followedVehicle = GhostManager.Instance.ghostCar;
				followedVehicle.PlaybackEnded += HandlePlaybackEnded;
				// Reuses an existing radar component or adds one, then marks the car as a target
				// that always shows on the radar and tracks its position.
				MRObjectDetectedOnRadar radarMarker = followedVehicle.GetComponent<MRObjectDetectedOnRadar>();
				if (radarMarker == null)
				{
					radarMarker = followedVehicle.gameObject.AddComponent<MRObjectDetectedOnRadar>();
				}
				radarMarker.objectType = Radar3DObjectType.TARGET;
				radarMarker.alwaysShowOnRadar = true;
				radarMarker.updateRadarPosition = true;
			}
			else
			{
				Debug.Log("Ghost Car is NULL!");
				return;
			}
			InitIndicators();
		}

		/// <summary>
		/// Runs once per replay, because the handler unsubscribes itself first. Ending in JustRight
		/// means success through isGameOver; ending TooClose or TooFar shows the matching message
		/// and fails the level.
		/// </summary>
		private void HandlePlaybackEnded()
		{
			followedVehicle.PlaybackEnded -= HandlePlaybackEnded;
			if (FollowIndicator.Instance.distance == FollowIndicator.DistanceBracket.JustRight)
			{
				isGameOver = true;
				return;
			}
			if (FollowIndicator.Instance.distance == FollowIndicator.DistanceBracket.TooClose)
			{
				MessageDisplayManager.Instance.DisplayMessage(messageGotTooClose);
			}
			else
			{
				MessageDisplayManager.Instance.DisplayMessage(messageGotTooFar);
			}
			GameManager.Instance.PlayEndGameAnimation(GameResult.Failed);
		}

		private void InitIndicators()
		{
			// Maps the warning distances onto the bar's 0 to 1 range. With the defaults 5, 10, 20
			// and 30 this gives (10 - 5) / 25 = 0.2 and (20 - 5) / 25 = 0.6. maxDistance must
			// differ from minDistance, since both ratios divide by their difference.
			float minWarningChangeValue = (minDistanceWarning - minDistance) / (maxDistance - minDistance);
			float maxWarningChangeValue = (maxDistanceWarning - minDistance) / (maxDistance - minDistance);
			FollowIndicator.Instance.barProgress.colorZones[0].changeValue = minWarningChangeValue;
			FollowIndicator.Instance.barProgress.colorZones[1].changeValue = maxWarningChangeValue;
			FollowIndicator.Instance.barProgress.InitColorZones();
			// Both indicator offsets lift the marker above the car's origin by the height of its
			// combined bounds.
			Bounds bounds = Util.CalculateObjectBounds(followedVehicle.gameObject);
			FollowIndicator.Instance.carIndicator.worldTarget = followedVehicle.transform;
			FollowIndicator.Instance.carIndicator.targetOffsetCabCam = bounds.size.y * Vector3.up;
			FollowIndicator.Instance.carIndicator.targetOffsetOutsideCam = bounds.size.y * Vector3.up;
		}

		private void SetIndicator()
		{
			// Progress is 1 at minDistance and 0 at maxDistance, and it is not clamped here. With
			// the defaults, 15 units gives 1 - 10 / 25 = 0.6, and 40 units gives -0.4.
			FollowIndicator.Instance.Progress = 1f - (currentDistance - minDistance) / (maxDistance - minDistance);
		}

		private void HandleTimePassed()
		{
			FollowIndicator.Instance.VisibilityTimePassed -= HandleTimePassed;
			GameManager.Instance.PlayEndGameAnimation(GameResult.Failed);
		}

		private void HandleGameRestart()
		{
			ResetVehicle();
		}

		private void HandleGameFinished()
		{
			ResetVehicle();
		}

		/// <summary>
		/// Shared by finish and restart. It drops the replay car and its PlaybackEnded handler,
		/// which also stops Update from measuring distance until the next ghost load.
		/// </summary>
		private void ResetVehicle()
		{
			if (followedVehicle != null)
			{
				followedVehicle.PlaybackEnded -= HandlePlaybackEnded;
				followedVehicle = null;
			}
		}

		/// <summary>
		/// Ignored until following has started. JustRight hides any running countdown. TooClose and
		/// TooFar either fail at once or warn and start the countdown, depending on gameFinishType.
		/// </summary>
		private void HandleWarningDistanceChanged(FollowIndicator.DistanceBracket distanceState)
		{
			Debug.Log("WARNING DISTANCE CHANGE " + FollowStarted() + " distanceState = " + distanceState);
			if (followedVehicle != null)
			{
				Debug.Log(GameManager.Instance.GameState + ":" + followedVehicle.enabled);
			}
			if (!FollowStarted())
			{
				return;
			}
			switch (distanceState)
			{
			case FollowIndicator.DistanceBracket.JustRight:
				FollowIndicator.Instance.HideDistanceTimer();
				break;
			case FollowIndicator.DistanceBracket.TooClose:
				switch (gameFinishType)
				{
				case GameFinishType.EndWhenOutOfBounds:
					MessageDisplayManager.Instance.DisplayMessage(messageGotTooClose);
					GameManager.Instance.PlayEndGameAnimation(GameResult.Failed);
					break;
				case GameFinishType.WaitWhenOutOfBounds:
					MessageDisplayManager.Instance.DisplayMessage(messageGettingTooClose);
					FollowIndicator.Instance.ShowDistanceTimer(warningZoneTimer);
					break;
				}
				break;
			case FollowIndicator.DistanceBracket.TooFar:
				switch (gameFinishType)
				{
				case GameFinishType.EndWhenOutOfBounds:
					MessageDisplayManager.Instance.DisplayMessage(messageGotTooFar);
					GameManager.Instance.PlayEndGameAnimation(GameResult.Failed);
					break;
				case GameFinishType.WaitWhenOutOfBounds:
					MessageDisplayManager.Instance.DisplayMessage(messageGettingTooFar);
					FollowIndicator.Instance.ShowDistanceTimer(warningZoneTimer);
					break;
				}
				break;
			}
		}

		private void DistanceWrongAction()
		{
			switch (gameFinishType)
			{
			case GameFinishType.EndWhenOutOfBounds:
				MessageDisplayManager.Instance.DisplayMessage(messageGotTooClose);
				GameManager.Instance.PlayEndGameAnimation(GameResult.Failed);
				break;
			case GameFinishType.WaitWhenOutOfBounds:
				FollowIndicator.Instance.ShowDistanceTimer(warningZoneTimer);
				break;
			}
		}

		/// <summary>
		/// Called when a warning countdown runs out. A bar in zone 0 is reported as too far and any
		/// other zone as too close, and both fail the level.
		/// </summary>
		private void HandleDistanceTimePassed()
		{
			if (FollowIndicator.Instance.barProgress.zone == 0)
			{
				MessageDisplayManager.Instance.DisplayMessage("You got too far!");
				GameManager.Instance.PlayEndGameAnimation(GameResult.Failed);
			}
			else
			{
				MessageDisplayManager.Instance.DisplayMessage("You got too close!");
				GameManager.Instance.PlayEndGameAnimation(GameResult.Failed);
			}
		}

		protected override bool CanEndGame()
		{
			return isGameOver;
		}
	}
}
