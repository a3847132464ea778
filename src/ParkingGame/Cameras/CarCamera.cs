/*
 * Each LateUpdate places the camera distance behind the vehicle along its forward direction and
 * height above it, aimed at the vehicle's position. With no GameManager or vehicle, the camera
 * stays where it is. StartLookFromAnimation records the current pose and time. The following
 * frames then blend from that pose to the follow pose until lookDuration has passed. Awake falls
 * back to the object's own Camera when the camera field is empty.
 */
using System;
using ParkingGame.Gameplay;
using UnityEngine;

namespace ParkingGame.Cameras
{
    /// <summary>
    /// The outside camera: it stays distance behind and height above the vehicle, looking at it.
    /// StartLookFromAnimation moves it from wherever it points back to that place over lookDuration.
    /// </summary>
    public class CarCamera : MonoBehaviour
    {
        public Camera camera;
        public float distance = 8;
        public float height = 3;
        public float lookDuration = 1;

        /// <summary>
        /// A negative value means no blend is running.
        /// </summary>
        private float lookFromTime = -1;
        private Vector3 lookFromPosition;
        private Quaternion lookFromRotation;

        public event Action LookAtAnimationFinished;

        private void Awake()
        {
            if (camera == null)
            {
                camera = GetComponent<Camera>();
            }
        }

        public void StartLookFromAnimation()
        {
            lookFromTime = Time.time;
            lookFromPosition = transform.position;
            lookFromRotation = transform.rotation;
        }

        private void LateUpdate()
        {
            Vehicle vehicle = GameManager.Instance != null ? GameManager.Instance.Vehicle : null;
            if (vehicle == null)
            {
                return;
            }

            Transform target = vehicle.transform;
            Vector3 position = target.position - target.forward * distance + Vector3.up * height;
            Quaternion rotation = Quaternion.LookRotation(target.position - position);

            if (lookFromTime >= 0)
            {
                // With lookDuration 1, a frame 0.25 s after the start gives t 0.25, a quarter of
                // the way along. Once t reaches 1, the blend ends and lookFromTime returns to -1.
                float t = Mathf.Clamp01((Time.time - lookFromTime) / lookDuration);
                position = Vector3.Lerp(lookFromPosition, position, t);
                rotation = Quaternion.Lerp(lookFromRotation, rotation, t);
                if (t >= 1)
                {
                    lookFromTime = -1;
                }
            }

            transform.position = position;
            transform.rotation = rotation;
        }
    }
}
