using UnityEngine;

namespace ParkingGame.Cameras
{
    /// <summary>
    /// Holds the vehicle's cameras and switches between the outside camera (CarCamera) and the
    /// registered cabin camera: the one of the chosen type is enabled, the other disabled.
    /// </summary>
    public class CameraSettingsManager : MonoBehaviour
    {
        public static CameraSettingsManager Instance { get; private set; }

        public CarCamera CarCamera { get; private set; }
        public Camera CabCamera { get; private set; }
        public CameraType CurrentType { get; private set; }

        private void Awake()
        {
            Instance = this;
            CarCamera = GetComponentInChildren<CarCamera>();
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void RegisterCabinCam(Camera cabCamera)
        {
            CabCamera = cabCamera;
        }

        public void ChangeCameraType(CameraType type)
        {
            CurrentType = type;
            if (CabCamera != null)
            {
                CabCamera.enabled = type == CameraType.Cabin;
            }
            if (CarCamera != null)
            {
                CarCamera.camera.enabled = type == CameraType.Outside;
            }
        }
    }
}
