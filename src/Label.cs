using UnityEngine;

/// <summary>
/// The text shown by a GUI object.
/// </summary>
public class Label : MonoBehaviour
{
	public string Text;
}
