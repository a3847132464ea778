/*
 * Runs in edit mode as well as play mode. AnchorTransform finds the object tagged anchorTag on
 * first use and caches its transform, searching again on each read while none is found.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AnchorToOtherObject : MonoBehaviour
{
	public bool individualRotation;

	public string anchorTag = string.Empty;

	private Transform anchorTransform;

	private Transform AnchorTransform
	{
		get
		{
			if (anchorTransform == null)
			{
				GameObject anchorObject = GameObject.FindWithTag(anchorTag);
				if (anchorObject != null)
				{
					anchorTransform = anchorObject.transform;
				}
			}
			return anchorTransform;
		}
	}
}
