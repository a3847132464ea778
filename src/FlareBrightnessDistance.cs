using UnityEngine;

/// <summary>
/// Scales a lens flare's brightness inversely with the car camera's distance.
/// </summary>
public class FlareBrightnessDistance : MonoBehaviour
{
    float brightnessDistWeaknessStr;
    
    LensFlare flare;
    float startBrightness;

    public CarCameras cam;
    bool cameraIsSet;
    void Start()
    {
        flare = GetComponent<LensFlare>();

        startBrightness = flare.brightness;

        if(cam == null) {
            cam = FindObjectOfType<CarCameras>();
        }

        // With no CarCameras found, the component is disabled, so Update never reads a null
        // camera.
        if(cam == null) enabled = false;
    }

    void Update()
    {
        // Equals the starting brightness at distanceMin; at twice that distance, for example, it
        // is half as bright.
        flare.brightness = (cam.distanceMin * startBrightness) / cam.distance;
    }
}
