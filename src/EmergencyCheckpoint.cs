/*
 * Turns a waypoint into a zone where the vehicle must hold still to shrink an emergency object
 * away. While the waypoint is active, a coroutine runs once per frame and checks two things:
 * whether the box trigger holds the vehicle, and whether the vehicle is slower than a threshold.
 * When both hold, progress rises and the object shrinks; otherwise progress decays and the object
 * regrows. Trigger enter and exit keep a collider count that sets the inside flag, SetActive
 * starts or stops the loop, and ResetObjectState clears all progress. Static events report start,
 * stop and finish, and settings round-trip through elementParameters under fixed keys.
 */
using UnityEngine;
using System.Collections;
using ParkingGame.Gameplay;
using ParkingGame.Waypoints;
using ParkingGame.Cameras;
using System;

public class EmergencyCheckpoint : Waypoint
{
	public Transform emergencyObject;   
	public string infoText = "STOP HERE TO PUT OUT FIRE";
	public GameObject infoObj;

	private GameObject infoObjectInstance;

	public bool isStepEnd;
	
	/// <summary>
	/// Progress kept in the range 0 to 1; the emergency object's scale is initialScale times (1 -
	/// percentFinished).
	/// </summary>
	[HideInInspector] public float              percentFinished = 0.0f;
	[HideInInspector] public bool               isFinished      = false;
	[HideInInspector] public bool               isVehicleInside = false;

	public float maxRequiredVelocity = 5.0f;
	public float actionSpeed = 1.0f;

	private bool isActing = false;
	
	/// <summary>
	/// A vehicle can carry several colliders, so entries are counted and the vehicle only counts as
	/// gone when the count falls back to zero.
	/// </summary>
	[HideInInspector] public int            vehicleCollidersCount = 0;

	private BoxCollider trigger;
	private IEnumerator activeCoroutine;

	private Vector3 initialScale;
	private OnObjectAnimationPlayer animationPlayer;

    /// <summary>
    /// These events are static and shared by every checkpoint, so destroying any one instance
    /// clears the subscribers for all of them.
    /// </summary>
    public static Action<EmergencyCheckpoint> ActionStarted;
    public static Action<EmergencyCheckpoint> ActionStopped;
    public static Action<EmergencyCheckpoint> ActionFinished;

    private void OnActionStarted() {
        Debug.LogError("Action Start EVENT!");
        isActing = true;
        if (infoObjectInstance != null)
        {
            infoObjectInstance.SetActive(false);
        }

        if(ActionStarted != null) {
            ActionStarted(this);
        }
    }

    private void OnActionStopped() {
        Debug.LogError("Action Stopped EVENT!");
        isActing = false;
        if(infoObjectInstance != null)
        {
            infoObjectInstance.SetActive(true);
        }
        if(ActionStopped != null) {
            ActionStopped(this);
        }
    }

    /// <summary>
    /// Setting isFinished keeps Check from reaching the progress branch again, and VisitWaypoint
    /// runs after listeners have been told.
    /// </summary>
    private void OnActionFinished() {
        Debug.LogError("Action Finished EVENT!");
        isActing = false;
        isFinished = true;

        if(ActionFinished != null) {
            ActionFinished(this);
        }

        VisitWaypoint();
    }
    
    protected override void Start()
    {
		base.Start();

        InitTextObject();
	}

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if(infoObjectInstance)
        {
            Destroy(infoObjectInstance);
        }
    }
    
	/// <summary>
	/// With actionSpeed 1, progress rises 0.1 per second, so it goes from zero to full in 10 s;
	/// outside the conditions it falls 0.25 per second, so full progress drains in 4 s.
	/// </summary>
	private IEnumerator Check()
	{
		while (true) {
			if ( !isFinished && isVehicleInside && GameManager.Instance.Vehicle != null &&
			    GameManager.Instance.Vehicle.Rigidbody.velocity.magnitude < maxRequiredVelocity) {
				if ( !isActing ) {
					OnActionStarted();
				}
				percentFinished = Mathf.Clamp(percentFinished + Time.deltaTime * actionSpeed * 0.1f, 0, 1);
				emergencyObject.localScale = (1 - percentFinished) * initialScale;
				// Clamp returns exactly 1 at the top, so this matches once progress saturates.
				if (Mathf.Approximately(percentFinished, 1.0f)) {
                    OnActionFinished();
					// Only a checkpoint that ends a step plays an animation: the next step's
					// animation if one exists, otherwise the end-of-game sequence.
					if(isStepEnd) {
                        if(GameManager.Instance.HasNextStep()) {
                            animationPlayer.CallAnimation();
                        } else {
                            GameManager.Instance.PlayEndGameAnimation(GameResult.Finished);
                        }
						
					}
				}
			} else {
				if ( isActing ) {
					OnActionStopped();
				}
				percentFinished = Mathf.Clamp(percentFinished - Time.deltaTime * 0.25f, 0, 1);
				emergencyObject.localScale = (1 - percentFinished) * initialScale;
			}
			yield return new WaitForEndOfFrame();
		}
	}
		
	public override void OnTriggerEnter (Collider other)
	{
		// Only colliders on the vehicle layer are counted, and nothing is counted while the game
		// is paused.
		if (other.gameObject.layer == vehicleLayer && !GameManager.Instance.IsPaused) {
			vehicleCollidersCount++;
			isVehicleInside = true;
		}
	}
	
	public void OnTriggerExit (Collider collider)
	{
		if (collider.gameObject.layer == vehicleLayer && !GameManager.Instance.IsPaused) {
			vehicleCollidersCount = Mathf.Max(vehicleCollidersCount - 1, 0);
			if (vehicleCollidersCount == 0) {
				isVehicleInside = false;
			}
		}
	}
		
	/// <summary>
	/// Any visibility below 1 hides the visual and halts the loop. Full visibility first stops any
	/// earlier loop, so only one Check ever runs at a time.
	/// </summary>
	public override void SetActive (float visibility)
	{
		if (visibility < 1.0f) {
			if (activeCoroutine != null) {
				StopCoroutine(activeCoroutine);
				activeCoroutine = null;
			}
			waypointVisualInstance.Visibility = 0;
			waypointVisualInstance.Enabled = false;
		} else {
			if (activeCoroutine != null) {
				StopCoroutine(activeCoroutine);
				activeCoroutine = null;
			}
            activeCoroutine = Check();
			StartCoroutine(activeCoroutine);
			waypointVisualInstance.Visibility = 1f;
			waypointVisualInstance.Enabled = true;
		}
	}
	
	/// <summary>
	/// The loop is stopped here and is not restarted; progress only resumes after a later SetActive
	/// with full visibility.
	/// </summary>
	public override void ResetObjectState ()
	{
		base.ResetObjectState();

		percentFinished = 0;
		vehicleCollidersCount = 0;
        isVehicleInside = false;
		isActing = false;
        isFinished = false;

		if (activeCoroutine != null) {
			StopCoroutine(activeCoroutine);
			activeCoroutine = null;
		}

        if (infoObjectInstance != null)
        {
            infoObjectInstance.SetActive(true);
        }
	}

    /// <summary>
    /// The hint prefab needs its first child to be an exSpriteFont for the text to be set. For the
    /// cab camera, the label sits zSize × 1.2 along the target's forward plus 3 units up, so the
    /// default zSize of 5 gives 6 units forward.
    /// </summary>
    void InitTextObject()
    {
        if(infoObj != null)
        {
            infoObjectInstance = Instantiate(infoObj);
            float zSize = 5.0f;
            if (waypointVisualInstance != null)
            {
                zSize = waypointVisualInstance.Size.z;
            }
            var infoFont = infoObjectInstance.transform.GetChild(0).GetComponent<exSpriteFont>();
            if (infoFont != null)
            {
                infoFont.text = infoText;
            }
            TranslatePosition translatePosition = infoObjectInstance.AddComponent<TranslatePosition>();
            translatePosition.guiCam = Camera.main;
            translatePosition.worldCam = CameraSettingsManager.Instance.CarCamera.camera;
            translatePosition.worldTarget = transform;
            translatePosition.targetOffsetCabCam = zSize * 1.2f * translatePosition.worldTarget.forward + translatePosition.worldTarget.up * 3.0f;
            translatePosition.targetOffsetOutsideCam = translatePosition.worldTarget.up * 4.0f;
            translatePosition.scaleWithDistance = true;
            translatePosition.guiCamDepthOffset = 32.0f;
        }
    }
    
	protected override void ElementParametersLoaded ()
	{
		base.ElementParametersLoaded ();
		// Keys must match those written in ElementParametersSaving exactly, including the spelling
		// "MaxReqiuredVelocity".
		maxRequiredVelocity = (float) elementParameters["MaxReqiuredVelocity"];
		actionSpeed  = (float) elementParameters["ActionSpeed"];
		animationPlayer = GetComponent<OnObjectAnimationPlayer>();
		trigger = GetComponent<BoxCollider>();
		float[] v = (float[])elementParameters["TriggerSize"];
		trigger.size = new Vector3(v[0], v[1], v[2]);
		v = (float[])elementParameters["TriggerOffset"];
		trigger.center = new Vector3(v[0], v[1], v[2]);
		v = (float[])elementParameters["EmObjectPosition"];
		emergencyObject.position = new Vector3(v[0], v[1], v[2]);
		v = (float[])elementParameters["EmObjectRotation"];
		emergencyObject.rotation = Quaternion.Euler(v[0], v[1], v[2]);
		v = (float[])elementParameters["EmObjectLocalScale"];
		emergencyObject.localScale = new Vector3(v[0], v[1], v[2]);
		// Captured after the loaded scale is applied, so shrinking always starts from the saved
		// size.
		initialScale = emergencyObject.localScale;

        // IsStepEnd is optional, but every other key here is read unconditionally and throws if it
        // is absent.
        if(elementParameters.ContainsKey("IsStepEnd"))
        {
            isStepEnd = (bool)elementParameters["IsStepEnd"];
        }
	}
	
	protected override void ElementParametersSaving ()
	{
		base.ElementParametersSaving ();
		elementParameters["MaxReqiuredVelocity"] = maxRequiredVelocity;
		elementParameters["ActionSpeed"] = actionSpeed;
        elementParameters["IsStepEnd"] = isStepEnd;
		// Saving may run before parameters are loaded, when trigger has not been fetched yet.
		if (trigger == null) {
			trigger = GetComponent<BoxCollider>();		
		}
		Vector3 v = trigger.size;
		elementParameters["TriggerSize"] = new float[3]{v.x, v.y, v.z};
		v = trigger.center;
		elementParameters["TriggerOffset"] = new float[3]{v.x, v.y, v.z};
		v = emergencyObject.position;
		elementParameters["EmObjectPosition"] = new float[3]{v.x, v.y, v.z};
		// Rotation is stored as Euler angles and rebuilt with Quaternion.Euler on load.
		v = emergencyObject.rotation.eulerAngles;
		elementParameters["EmObjectRotation"] = new float[3]{v.x, v.y, v.z};
		v = emergencyObject.localScale;
		elementParameters["EmObjectLocalScale"] = new float[3]{v.x, v.y, v.z};
	}

}
