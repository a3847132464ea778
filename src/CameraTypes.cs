using System;
using UnityEngine;
using ParkingGame.Cameras;
using CameraType = ParkingGame.Cameras.CameraType;

/// <summary>
/// An immutable pair of a relative camera position and a camera type, set in the constructor and
/// exposed through read-only properties. Nothing in this class uses the nested KeyC enum.
/// </summary>
public class CameraTypes
{
    public enum KeyC
    {
        Back, Outside, Center, Front, Right, Left
    }

    private RelativeCameraPosition currentPosition;
    private CameraType currentType;

    public CameraTypes(RelativeCameraPosition position, CameraType type)
    {
        currentPosition = position;
        currentType = type;
    }

    public CameraType Type { get { return currentType; } }

    public RelativeCameraPosition Position { get { return currentPosition; } }
}
