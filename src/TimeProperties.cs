using System;
using UnityEngine;

/// <summary>
/// The lighting of one time of day, applied by RealTimeManager.
/// </summary>
[Serializable]
public class TimeProperties
{
	public Color grad1;
	public Color grad2;
	public Color grad3;
	public Material skybox;
	public float skyboxExposure = 1f;
	public Color fogCol;
	public Color lightColor;
}
