using System;
using System.Collections.Generic;
using ParkingGame;
using ParkingGame.Cameras;
using ParkingGame.Gameplay;
using ParkingGame.Levels;
using UnityEngine;
using Random = UnityEngine.Random;
using CameraType = ParkingGame.Cameras.CameraType;

/// <summary>
/// Lets a child camera act as binoculars in the level: on level load, if the steering setup is
/// Binoculars, it turns on that camera and registers it as the cab camera, after saving the
/// previous cab camera. Restart and preload put the saved camera back. Input code sets rotX and
/// rotY and calls CalculateRotationDestination, and LateUpdate eases the camera toward that target
/// while removing roll. StopRotation fixes the target where the camera is and clamps the angles
/// around the starting rotation. The limits and the dampening are saved and loaded as level element
/// parameters.
/// </summary>
public class Binoculars : LevelElement {
	[HideInInspector]
	public float rotX;
	[HideInInspector]
	public float rotY;
	[HideInInspector]
	public Quaternion origRot;

	Quaternion rotationDestination;
	Camera binocularsCamera;
	Transform binocularsCameraTransform;

	Camera cabinCamera;
	
	[Range(10, 25)]
	public float maxXAngle = 15.0f;
	[Range(15, 120)]
	public float maxYAngle = 90.0f;

	[Range(0.5f, 2f)]
	public float rotationDampening = 1f;

	void Awake () {
		base.Awake();
	}

	void Start() {
		StartInitialize();
	}

	/// <summary>
	/// Стартовая инициализация
	/// </summary>
	private void StartInitialize()
	{
		binocularsCamera = GetComponentInChildren<Camera>();
		
		binocularsCameraTransform = binocularsCamera.transform;
		// The starting local rotation has to be cached before InitSettings, which resets the
		// camera to it.
		origRot = binocularsCameraTransform.localRotation;
		InitSettings();
		
		if (GameManager.Instance != null)
		{
			GameManager.Instance.LevelLoaded += HandleLevelLoaded;
			GameManager.Instance.GameRestart += ReturnToDefaultCabinCamera;
			GameManager.Instance.LevelPreload += ReturnToDefaultCabinCamera;
		}
	}

	/// <summary>
	/// Removes the three GameManager handlers so its events don't keep calling into a destroyed
	/// component.
	/// </summary>
	void OnDestroy()
	{
		if (GameManager.Instance != null)
		{
			GameManager.Instance.LevelLoaded -= HandleLevelLoaded;
			GameManager.Instance.GameRestart -= ReturnToDefaultCabinCamera;
			GameManager.Instance.LevelPreload -= ReturnToDefaultCabinCamera;
		}
	}

	/// <summary>
	/// Инициализация настроек
	/// </summary>
	void InitSettings()
	{
		if (BinocularsCameraCollider.Instance != null)
		{
			// The collider's binoculars are disabled before the camera is reset and set up again
			// afterwards.
			BinocularsCameraCollider.Instance.DisableBinoculars();
		}
		
		if (binocularsCamera == null)
		{
			binocularsCamera = GetComponentInChildren<Camera>();
			binocularsCameraTransform = binocularsCamera.transform;
		}
            
		binocularsCameraTransform.localRotation = origRot;
		rotationDestination = origRot;

		// The angles are reset to zero, not to origRot's angles.
		rotX = 0;
		rotY = 0;
		
		if (BinocularsCameraCollider.Instance != null)
		{
			BinocularsCameraCollider.Instance.InitBinoculars(this, GetComponentInChildren<Camera>());
		}
	}

	void HandleLevelLoaded() {
		if (SteeringOptionsManager.Instance != null) {
            
			if(SteeringOptionsManager.Instance.CurrentSteeringSetup.setupName == SteeringSetupName.Binoculars) {
				if(binocularsCamera != null) {
					binocularsCamera.enabled = true;
					// The current cab camera is saved before the binoculars camera replaces it, so
					// ReturnToDefaultCabinCamera can restore it.
					SaveAndChangeCabinCamera();
				}
			}else {
				if(binocularsCamera != null) {
					binocularsCamera.enabled = false;
				}
			}
            
		}
	}
	
	/// <summary>
	/// Сохраняет текущую камеру и меняет на бинокль
	/// </summary>
	private void SaveAndChangeCabinCamera()
	{
		cabinCamera = CameraSettingsManager.Instance.CabCamera;
		
		CameraSettingsManager.Instance.RegisterCabinCam(binocularsCamera);
		CameraSettingsManager.Instance.ChangeCameraType(CameraType.Cabin);
	}
	
	/// <summary>
	/// Устанавливает в качестве камеры кабины камеру, которой она была изначально
	/// </summary>
	public void ReturnToDefaultCabinCamera()
	{
		// Does nothing if the binoculars were never switched in on this object.
		if (cabinCamera != null)
		{
			CameraSettingsManager.Instance.RegisterCabinCam(cabinCamera);
		}
	}

	
	void LateUpdate () {
		
		// Moves a fixed share of the remaining angle each frame; at 60 fps with dampening 1 the
		// factor is about 0.0417, so the motion slows as the target gets close.
		Quaternion internalCameraRotation = Quaternion.Lerp(
			binocularsCameraTransform.localRotation, rotationDestination, Time.deltaTime * rotationDampening * 2.5f);
		
		binocularsCameraTransform.localRotation = internalCameraRotation;
		// Rotates about local z by the negative of the world z angle, which cancels any roll the
		// lerp brought in.
		binocularsCameraTransform.Rotate(0, 0, -binocularsCameraTransform.eulerAngles.z);
		
	}

	public void CalculateRotationDestination()
	{
		// The Vector2 becomes a Vector3 with z set to 0, so the target has no roll.
		rotationDestination = Quaternion.Euler(new Vector2(rotX, rotY));
	}

	public void StopRotation()
	{
		rotationDestination = binocularsCameraTransform.localRotation;
		
		rotX = rotationDestination.eulerAngles.x;
		// Maps angles above 180 to negative ones, for example 350 becomes -10, so the clamp below
		// works on a range centred on zero.
		if (rotX > 180)
		{
			rotX = (360 - rotX) * -1;
		}
		
		rotY = rotationDestination.eulerAngles.y;
		if (rotY > 180)
		{
			rotY = (360 - rotY) * -1;
		}
		
		// Keeps the angles within maxXAngle and maxYAngle of the starting rotation's angles.
		rotX = Mathf.Clamp(rotX, origRot.eulerAngles.x - maxXAngle, origRot.eulerAngles.x + maxXAngle);
		rotY = Mathf.Clamp(rotY, origRot.eulerAngles.y - maxYAngle, origRot.eulerAngles.y + maxYAngle);
	}


	public override void ResetObjectState()
	{
		base.ResetObjectState();

		InitSettings();
	}

	protected override void ElementParametersLoaded() {
		base.ElementParametersLoaded();

		// The values are unboxed as float, so they must have been stored as floats, as
		// ElementParametersSaving does.
		maxXAngle = (float)elementParameters["maxXAngle"];
		maxYAngle = (float)elementParameters["maxYAngle"];
		rotationDampening = (float)elementParameters["rotationDampening"];
	}

	protected override void ElementParametersSaving() {
		base.ElementParametersSaving();

		if (elementParameters == null) {
			elementParameters = new Dictionary<object, object>();
		}

		elementParameters["maxXAngle"] = maxXAngle;
		elementParameters["maxYAngle"] = maxYAngle;
		elementParameters["rotationDampening"] = rotationDampening;
	}
}
