/*
 * Ends a level when the vehicle waits slowly inside a box trigger after every waypoint has been
 * visited. The vehicle's end-game trigger events set IsInFinishZone. Each frame, the base monitor
 * and Update check the step conditions, and Update also shows the zone visuals and turns the frame
 * green once all waypoints are done. A zone with hasNextStep plays its animation once instead of
 * ending the game. The trigger size and flag are loaded from and saved to the elementParameters
 * dictionary.
 */
using ParkingGame.Gameplay;
using ParkingGame.Levels;
using ParkingGame.Waypoints;
using System.Collections.Generic;
using UnityEngine;


namespace ParkingGame.Levels
{
    [RequireComponent (typeof(BoxCollider))]
    [RequireComponent (typeof(OnObjectAnimationPlayer))]
    public class BoatZoneFinish : GameFinishMonitor, IParkingPoint
    {
        /// <summary>
        /// Set to 0.35 by InitSettings.
        /// </summary>
        public float RequiredPrecision
        {
            get;
            private set;
        }
        public float ParkingPrecision
        {
            get;
            private set;
        }

        public bool hasNextStep = false;
        public GameObject visuals;
        public FrameVisual frame;

        BoxCollider trigger;
        OnObjectAnimationPlayer animationPlayer;
        ParticleWaypointVisual visualsInstance;
        FrameVisual frameInstance;

        Vehicle vehicle;

        /// <summary>
        /// Assigned in Start only in play mode, so the last zone started is the one returned.
        /// </summary>
        private static BoatZoneFinish _instance;
        public static BoatZoneFinish Instance
        {
            get { return _instance; }
        }
    
        /// <summary>
        /// Set after the step-end animation is called, so that animation fires only once.
        /// </summary>
        bool isStepEndCalled = false;
        public bool IsInFinishZone { get; private set; }
        float maxAwardedDistance;

        protected void Start ()
        {
           
            if (Application.isPlaying)
            {
                IsInFinishZone = false;
                _instance = this;
            }
        }
        protected override void OnDestroy ()
        {
            base.OnDestroy ();
            Destroy(visualsInstance);
            if (vehicle != null) {
                vehicle.EndGameTriggerEntered -= HandleEndGameTriggerEntered;
                vehicle.EndGameTriggerExited -= HandleEndGameTriggerExited;
            }
        }
    
        protected override void Update ()
        {
            base.Update ();
            // CanEndGame is false whenever hasNextStep is set, so such a zone only plays its
            // animation.
            if (hasNextStep) {
                    if (CanStepEnd () && !isStepEndCalled) {
                        animationPlayer.CallAnimation ();
                        isStepEndCalled = true;
                    }
                }
            // The activeInHierarchy and colour checks avoid repeating SetActive or colour writes
            // every frame.
            if(WaypointManager.Instance.VisitedAll){
                if(visualsInstance != null && !visualsInstance.gameObject.activeInHierarchy){
                    visualsInstance.gameObject.SetActive (true);
                }
                if(frameInstance != null && frameInstance.Color != Color.green){
                    frameInstance.Color = Color.green;
                }
            }else{
                if(visualsInstance != null && visualsInstance.gameObject.activeInHierarchy){
                    visualsInstance.gameObject.SetActive (false);
                }
                if(frameInstance != null && frameInstance.Color != frame.defaultColor){
                    frameInstance.Color = frame.defaultColor;
                }
            }
        }

        protected override void EndGame ()
        {
            base.EndGame ();
            GameManager.Instance.Vehicle.StopEngine();
        }

        protected override bool CanEndGame ()
        {
            // A zone with a next step never ends the game directly.
            return CanStepEnd () && !hasNextStep;
        }

        bool CanStepEnd ()
        {
            // The vehicle must be inside the zone with all waypoints visited and a Velocity of at
            // most 5.
            return IsInFinishZone && WaypointManager.Instance.VisitedAll && vehicle.Velocity <= 5;
        }

        public override void ResetObjectState ()
        {
            base.ResetObjectState ();
            // Reset runs the full setup again: component lookups, vehicle hookup and visuals; the
            // visuals and frame are instantiated only the first time.
            InitSettings ();
        }

        protected override void ElementParametersLoaded ()
        {
            base.ElementParametersLoaded ();
            // The casts are unchecked, so a missing key throws, and triggerSize needs at least
            // three entries in x, y, z order.
            hasNextStep = (bool)elementParameters ["hasNextStep"];
            float[] triggerSize = (float[])elementParameters ["triggerSize"];
            if (trigger == null) {
                trigger = GetComponent<BoxCollider> ();
            }
            trigger.size = new Vector3 (triggerSize [0], triggerSize [1], triggerSize [2]);
            trigger.isTrigger = true;
            // Outside play mode only the collider is resized; no vehicle or visuals are set up.
            if (Application.isPlaying) {
                InitSettings ();
            }
        }

        protected override void ElementParametersSaving ()
        {
            base.ElementParametersSaving ();
            if (elementParameters == null) {
                elementParameters = new Dictionary<object, object> ();
            }
            elementParameters ["hasNextStep"] = hasNextStep;

            if (trigger == null) {
                trigger = GetComponent<BoxCollider> ();
            }
            // The size is stored in the same x, y, z layout that ElementParametersLoaded reads.
            elementParameters ["triggerSize"] = new float[]{ trigger.size.x, trigger.size.y, trigger.size.z };
        }

        private void InitSettings ()
        {
            if (trigger == null) {
                trigger = GetComponent<BoxCollider> ();
            }
            if (animationPlayer == null) {
                animationPlayer = GetComponent<OnObjectAnimationPlayer> ();
            }
            // If the vehicle is not loaded yet, setup waits for VehicleLoaded, and the handler
            // unsubscribes itself so it runs once.
            if (GameManager.Instance.Vehicle != null) {
                InitOnVehicleLoaded ();
            } else {
                GameManager.Instance.VehicleLoaded += InitOnVehicleLoaded;
            }
        
            // This is half the zone's horizontal diagonal: bounds of 4 by 3 on x and z give
            // sqrt(16 + 9) * 0.5 = 2.5.
            maxAwardedDistance = Mathf.Sqrt (trigger.bounds.size.x * trigger.bounds.size.x + trigger.bounds.size.z * trigger.bounds.size.z) * 0.5f;
            RequiredPrecision = 0.35f;

            if (visuals != null && visualsInstance == null) {
                visualsInstance = Instantiate (visuals).GetComponent<ParticleWaypointVisual> ();
            }
            SetupVisuals ();          
        }

        private void InitOnVehicleLoaded ()
        {
            GameManager.Instance.VehicleLoaded -= InitOnVehicleLoaded;
            vehicle = GameManager.Instance.Vehicle;
            // The vehicle can collide outside the zone and not while inside it.
            vehicle.cancollide = true;
            GameManager.Instance.Vehicle.EndGameTriggerEntered -= HandleEndGameTriggerEntered;
            GameManager.Instance.Vehicle.EndGameTriggerExited -= HandleEndGameTriggerExited;
            GameManager.Instance.Vehicle.EndGameTriggerEntered += HandleEndGameTriggerEntered;
            GameManager.Instance.Vehicle.EndGameTriggerExited += HandleEndGameTriggerExited;
        }

        void HandleEndGameTriggerEntered (Transform trigger)
        {
            // Any end-game trigger the vehicle reports counts, because the transform argument is
            // not checked.
            vehicle.cancollide = false;
            IsInFinishZone = true;
        }

        void HandleEndGameTriggerExited (Transform trigger)
        {
            vehicle.cancollide = true;
            IsInFinishZone = false;
        }

        void SetupVisuals ()
        {
            // The particle visual gets the raw trigger x and z with a height of 1, while the frame
            // uses the trigger size times localScale, enlarged by 10%. For example, size 4, 2, 6
            // at scale 2 gives a frame of 8.8, 4.4, 13.2.
            Vector3 flatScale = Vector3.Scale (trigger.size, transform.localScale);
            Vector3 visualSize = new Vector3 (trigger.size.x, 1f, trigger.size.z);
            if (visualsInstance != null) {
                visualsInstance.transform.parent=transform;
                visualsInstance.Size = visualSize;
                // This sits on the bottom face, half the scaled height below the centre: size.y 2 at
                // scale 1 places it 1 unit down.
                visualsInstance.transform.position = transform.position + Vector3.down * (trigger.size.y*transform.localScale.y) / 2f;
                visualsInstance.transform.localRotation = Quaternion.identity;
                // The visual stays hidden until Update sees every waypoint visited.
                visualsInstance.gameObject.SetActive (false);
            }
            if(frame!= null && frameInstance == null){
                frameInstance = Instantiate (frame);
                frameInstance.transform.localRotation = Quaternion.identity;
                frameInstance.name = "OutlineFrame";
                frameInstance.transform.position = transform.position + Vector3.down * (trigger.size.y*transform.localScale.y) / 2f;
                frameInstance.transform.rotation = transform.rotation;
                frameInstance.Size = flatScale * 1.1f;
                // Parenting comes last, and assigning parent keeps the world pose already set.
                frameInstance.transform.parent = transform;
            }
           
        }
    }
}
