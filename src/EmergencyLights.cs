/*
 * Drives the child LensFlares as flashing emergency lights with an optional looping siren,
 * reachable through a static instance. InitLights seeds each flare with a pattern value from
 * GetBrightnessValue, and FixedUpdate ramps each one between 0 and maxLightBrightness, scaled by
 * camera distance. Animation runs only while both static switches are true and the mode is neither
 * None nor AlwaysOn. Start must run before the other methods, since it finds the CarCameras object
 * used by every brightness write.
 */
using System.Collections.Generic;
using UnityEngine;

public class EmergencyLights : MonoBehaviour
{
    public static bool emergencyLightsSwitch = false;
    public enum EmergencyLightMode
    {
        None,
        LinearIncrease,
        LinearDecrease,
        SquaredIncrease,
        SquaredDecrease,
        Sinusoid,
        Cosinusoid,
        AlwaysOn
    }
	/// <summary>
	/// Per-flare state: unscaledBrightness is the ramp value before distance scaling, and isFading
	/// true means that value is rising.
	/// </summary>
	class EmergencyLight
	{
		public LensFlare light;
		public float unscaledBrightness;
		public bool isFading;

		public EmergencyLight(LensFlare flare, float brightness, bool fading) {
			this.light = flare;
			this.unscaledBrightness = brightness;
			this.isFading = fading;
		}

		public EmergencyLight(LensFlare flare, bool fading) {
			this.light = flare;
			this.unscaledBrightness = this.light.brightness;
			this.isFading = fading;
		}
	}

	public EmergencyLightMode lightsMode;
	public float flashSpeed = 3.0f;
	public float maxLightBrightness = 1.0f;

	CarCameras cam;
	float lastUsedDistance;

	List<EmergencyLight> lights = new List<EmergencyLight>();
    static bool _emergencyQualityLightsSwitch;
    static public bool emergencyQualityLightsSwitch
    {
        get { return _emergencyQualityLightsSwitch; }
        set
        {
            // Reinitializes only on a real change and only while lights would show, so turning
            // quality off just stops FixedUpdate and leaves flares at their last brightness.
            if(value != _emergencyQualityLightsSwitch)
            {
                _emergencyQualityLightsSwitch = value;
                if (_instance != null && _instance.ShowLights())
                {
                    _instance.InitLights();
                }

            }
           
        }

    }

	//sirens
	[Range(0f, 1f)]
	public float sirenVolume = 0.45f;
	public AudioClip sirenSound = null;
	AudioSource siren = null;

    static EmergencyLights _instance;
    static public EmergencyLights Instance { get { return _instance; } }
	void Start()
	{
        _instance = this;
        cam = FindObjectOfType<CarCameras> ();
		InitLights ();
        InitSirens();
	}

	void FixedUpdate() {
		if (ShowLights())
            for (int i = 0; i < lights.Count; i++) {
				float brightness = lights[i].unscaledBrightness;
				// With flashSpeed 3 and a fixedDeltaTime of 0.02, each tick moves 0.06, so a full
				// 0 to 1 ramp takes about 17 ticks.
				brightness += lights[i].isFading ? Time.fixedDeltaTime * flashSpeed : -Time.fixedDeltaTime * flashSpeed;
				brightness = Mathf.Clamp (brightness, 0.0f, maxLightBrightness);
				// Reversing at either bound after clamping makes the value bounce between 0 and
				// the maximum.
				if (brightness <= 0.0f || brightness >= maxLightBrightness) {
					lights[i].isFading = !lights[i].isFading;
				}
				lights[i].unscaledBrightness = brightness;
				// At camera distance equal to distanceMin the flare shows the full ramp value;
				// farther away it dims in proportion.
				lights[i].light.brightness = cam.distanceMin * brightness / cam.distance;
			}
	}

	bool ShowLights() {
		return lightsMode != EmergencyLightMode.AlwaysOn && lightsMode != EmergencyLightMode.None && emergencyLightsSwitch && emergencyQualityLightsSwitch;
	}

	void InitLights() {
		lights.Clear ();
		LensFlare[] lensFlares  = GetComponentsInChildren<LensFlare> ();
        int level;
        // A level name that parses as an integer forces the switch off, so such levels start with
        // dark flares.
        if (int.TryParse(ParkingGame.Gameplay.GameManager.Instance.CurrentLevelSettings.LevelName, out level))
        {
            emergencyLightsSwitch = false;
        }
		for (int i = 0; i < lensFlares.Length; i++) {
			var brightness = emergencyLightsSwitch ? GetBrightnessValue(i,lightsMode,lensFlares.Length) : 0.0f;
            // Every flare starts rising, so the starting pattern from GetBrightnessValue sets the
            // phase offset between flares.
            bool fading = true;
			lensFlares [i].brightness = cam.distanceMin * brightness/cam.distance;
			var light = new EmergencyLight(lensFlares [i],brightness,fading);
			lights.Add (light);
		}
	}

	void InitSirens() {
		if (sirenSound != null) {
			siren = gameObject.AddComponent<AudioSource> ();
			siren.clip = sirenSound;
			siren.minDistance = 25.0f;
			siren.maxDistance = 50.0f;
			siren.loop = true;
			siren.volume = sirenVolume;
			
			if (emergencyLightsSwitch)
				siren.Play ();
			else
				siren.Stop ();
		}
	}

	public void ChangeLightsMode(EmergencyLightMode mode) {
		lightsMode = mode;
		InitLights ();
	}

	public void SwitchEmergencyLights(bool lightsOn) {
		emergencyLightsSwitch = lightsOn;
		if (emergencyLightsSwitch) {
			InitLights ();
            if(siren != null) siren.Play ();
        } else {
			// Zeroed here because FixedUpdate stops writing once the switch is off.
			for (int i = 0; i < lights.Count; i++) {
				lights[i].unscaledBrightness = 0.0f;
				lights[i].light.brightness = 0.0f;
			}
			if(siren != null) siren.Stop ();
		}
	}

	public void SwitchEmergencyLights() {
		SwitchEmergencyLights (!emergencyLightsSwitch);
	}

	float GetBrightnessValue(int index, EmergencyLightMode mode, int lightsCount = 1) {
		//good to know: f(x)= ax² + bx + c
		switch (mode) {
		case EmergencyLightMode.LinearIncrease:
			// With 4 lights and maximum 1 this gives 0, 0.25, 0.5, 0.75; LinearDecrease gives 1,
			// 0.75, 0.5, 0.25.
			return (maxLightBrightness/lightsCount) * index;
		case EmergencyLightMode.LinearDecrease:
			return ((-maxLightBrightness/lightsCount) * index) + maxLightBrightness;
		// Parabola that is maximal at the ends and zero at the middle: with 4 lights and maximum
		// 1, a=0.25, b=-1, c=1, giving 1, 0.25, 0, 0.25.
		case EmergencyLightMode.SquaredIncrease:
			float bA = lightsCount / 2f;
			float a1 = -maxLightBrightness/(bA * bA - (lightsCount * bA));
			float b1 = -a1 * lightsCount;
			float c1 = maxLightBrightness;
			return a1 * (index) * (index) + b1 * (index) + c1;
		case EmergencyLightMode.SquaredDecrease:
			float bZ = lightsCount / 2f;
			// The mirror parabola, zero at the start and peaking mid-row: with 4 lights, a=-0.25,
			// b=1, giving 0, 0.75, 1, 0.75.
			float a2 = maxLightBrightness/(bZ * (bZ - lightsCount));
			float b2 = -a2 * lightsCount;
			return a2 * (index) * (index) + b2 * (index);
		case EmergencyLightMode.Sinusoid:
			// Alternates dark and full along the child order; Cosinusoid is the opposite phase.
			if(index % 2 == 0)
				return 0.0f;
			else
				return maxLightBrightness;
		case EmergencyLightMode.Cosinusoid:
			if(index % 2 == 0)
				return maxLightBrightness;
			else
				return 0.0f;
		case EmergencyLightMode.AlwaysOn:
			// ShowLights excludes AlwaysOn, so these flares keep this initial value and are never
			// animated.
			return maxLightBrightness;
		default:
			return 0.0f;
		}
	}

    private void OnDestroy()
    {
        // Clearing the static reference stops the quality-switch setter from reinitializing a
        // destroyed object.
        _instance = null;
    }
}
