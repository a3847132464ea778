// Stands in for the radar asset's marker component: an object carrying it shows on the 3D radar as the
// given kind of object, optionally always and following its position.
using UnityEngine;

public enum Radar3DObjectType
{
    TARGET
}

public class MRObjectDetectedOnRadar : MonoBehaviour
{
    public Radar3DObjectType objectType;
    public bool alwaysShowOnRadar;
    public bool updateRadarPosition;
}
