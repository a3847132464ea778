/*
 * An empty MonoBehaviour with no fields or behaviour.
 */
using UnityEngine;
using ParkingGame.Cameras;
using ParkingGame;

public class CameraNumeric : MonoBehaviour
{

}
