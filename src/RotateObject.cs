using UnityEngine;

public class RotateObject : MonoBehaviour {

    /// <summary>
    /// Вектор вращения в локальной системе координат в градусах(90, 0, -90)
    /// </summary>
    public Vector3 Axis;

    // Use this for initialization
    void Start () {
	    
	}

    void FixedUpdate()
    {
        transform.Rotate(Axis);
    }

}
