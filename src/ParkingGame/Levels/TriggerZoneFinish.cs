/*
 * Ends the level once a vehicle has entered this sphere trigger, after every waypoint was visited,
 * and has then nearly stopped. The trigger starts disabled. It is switched on when WaypointManager
 * reports all waypoints visited, which is checked on level load and on each waypoint-visited
 * event. Entering sets WasVisited, which puts up an emergency message. CanEndGame then checks the
 * car's speed, and EndGame plays the object's animation or falls back to the base ending. Game
 * finish and restart clear the visited flag, and the event subscriptions made in Awake are removed
 * in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;
using ParkingGame.Gameplay;
using ParkingGame.Waypoints;

namespace ParkingGame.Levels
{
    /// <summary>
    /// This is finish game monitor that triggers end level when a vehicle passes trough it.
    /// </summary>
    [RequireComponent(typeof(SphereCollider))]
    public class TriggerZoneFinish : GameFinishMonitor
    {
        /// trigger.
        private SphereCollider trigger;

        private OnObjectAnimationPlayer animationPlayer;

        /// car that passed.
        private Vehicle car;

        private bool wasVisited;

        private int vehicleLayer;

        public bool WasVisited
        {
            get => wasVisited; 
            // Setting true shows the emergency message and keeps its id, and setting false stops
            // that message. The event handlers below write the field directly, which skips this
            // message logic.
            set
            {
                wasVisited = value;
                if (wasVisited)
                {
                    warrningMessageID = MessageDisplayManager.Instance.DisplayMessage("STOP!\nEMERGENCY ALERT!",
                        MessageStyle.Emergency, 0, 1000000);
                }
                else
                {
                    MessageDisplayManager.Instance.StopMessageDisplay(warrningMessageID);
                }
            }
        }

        private int warrningMessageID;
        /// <summary>
        /// Called right after script instance was created. Initializing variables here.
        /// </summary>
        protected override void Awake()
        {
            if (Application.isPlaying) //other waise will be executed in editor mode too
            {
                //needed for active inheriting
                base.Awake();
                GameManager.Instance.GameFinished += HandleGameFinished;

                vehicleLayer = LayerMask.NameToLayer("Vehicle");
                // get componencts
                trigger = GetComponent<SphereCollider>();
                if (trigger != null)
                {
                    // Disabled so that an entry made before all waypoints are visited has no
                    // effect, until HandleLevelLoaded or HandleWaypointVisited enables it.
                    trigger.enabled = false;
                    trigger.isTrigger = true;
                }
                animationPlayer = GetComponent<OnObjectAnimationPlayer>();

                // Both singletons must already exist when Awake runs. OnDestroy null-checks them
                // because they may be gone during teardown.
                WaypointManager.Instance.WaypointVisited += HandleWaypointVisited;
                GameManager.Instance.LevelLoaded += HandleLevelLoaded;
                GameManager.Instance.GameRestart += HandleGameRestart;
            }
        }

        /// <summary>
        /// Called on MonoBehavior destroy.
        /// </summary>
        protected override void OnDestroy()
        {
            if (Application.isPlaying)
            {
                base.OnDestroy();
                if (WaypointManager.Instance != null)
                {
                    WaypointManager.Instance.WaypointVisited -= HandleWaypointVisited;
                }
                if (GameManager.Instance != null)
                {
                    GameManager.Instance.GameFinished -= HandleGameFinished;
                    GameManager.Instance.LevelLoaded -= HandleLevelLoaded;
                    GameManager.Instance.GameRestart -= HandleGameRestart;
                }
            }
        }

        /// <summary>
        /// Called when car passes trough trigger area.
        /// </summary>
        /// <param name="collider">Trigger.</param>
        private void OnTriggerEnter(Collider collider)
        {
            // The wasVisited check stops a second entry from showing the message again and
            // overwriting the stored id.
            if (!wasVisited && collider.gameObject.layer == vehicleLayer &&
                WaypointManager.Instance.VisitedAll)
            {
                WasVisited = true;
            }

        }

        // Handle level load event
        private void HandleLevelLoaded()
        {
            // The car is captured only here. After a restart it stays null, and CanEndGame stays
            // false until the next level load.
            car = GameManager.Instance.Vehicle;
            if (trigger != null)
            {
                if (WaypointManager.Instance.VisitedAll)
                {
                    trigger.enabled = true;
                }
                else
                {
                    trigger.enabled = false;
                }
            }
        }

        // Handle game restart event
        private void HandleGameRestart()
        {
            car = null;
            // The flag is written directly, so the setter's message handling is skipped and the
            // message is stopped explicitly here instead.
            wasVisited = false;
            MessageDisplayManager.Instance.StopMessageDisplay(warrningMessageID);
            warrningMessageID = 0;
        }

        // Handle waypoint visited event
        private void HandleWaypointVisited(Waypoint waypoint, bool isVisited)
        {
            // This handler only ever enables the trigger and ignores isVisited, so a waypoint
            // becoming unvisited does not disable it here.
            if (WaypointManager.Instance.VisitedAll && trigger != null)
            {
                trigger.enabled = true;
            }
        }

        /// Handle game finish event
        private void HandleGameFinished()
        {
            // The warning message is not stopped here, because the field is written directly
            // rather than through the setter.
            wasVisited = false;
            PlayerInput.Instance.UseRemote = false;
            if (trigger != null)
            {
                trigger.enabled = false;
            }
        }

        /// <summary>
        /// Check if game can end.
        /// </summary>
        /// <returns>Returns True if the zone was visited and the car has stopped</returns>
        protected override bool CanEndGame()
        {
            if (wasVisited && car != null)
            {
                // Both the linear and the angular speed must be below 2. For example, a velocity
                // of 1.5 with an angular velocity of 2.5 returns false, and the message keeps
                // showing.
                if (car.Rigidbody.velocity.magnitude < 2)
                {
                    if (car.Rigidbody.angularVelocity.magnitude < 2)
                    {
                        MessageDisplayManager.Instance.StopMessageDisplay(warrningMessageID);
                        return true;
                    }
                }
            }
            return false;
        }

        /// Called when game needs to end
        protected override void EndGame()
        {
            // Ending is left to the animation player when one is present. Otherwise an error is
            // logged and the base ending runs.
            if(animationPlayer != null)
            {
                animationPlayer.CallAnimation();
            }
            else
            {
                Debug.LogError("ERROR: Used animation checkpoint on object without animation caller, ending level.");
                base.EndGame();
            }
        }

        protected override void ElementParametersLoaded()
        {
            base.ElementParametersLoaded();
        }

        protected override void ElementParametersSaving()
        {
            base.ElementParametersSaving();
            // Ensures the dictionary exists for the base class's keys. This class adds no keys of
            // its own.
            if (elementParameters == null)
            {
                elementParameters = new Dictionary<object, object>();
            }
        }
    }
}
