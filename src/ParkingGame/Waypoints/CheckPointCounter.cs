using System.Collections;
using UnityEngine;

namespace ParkingGame.Waypoints
{
	/// <summary>
	/// The checkpoints' countdown text on the screen (3, 2, 1, GO!), shared through instance.
	/// </summary>
	public class CheckPointCounter : MonoBehaviour
	{
		public static CheckPointCounter instance;

		public exSpriteFont font;

		private IEnumerator message;

		private void Awake()
		{
			instance = this;
		}

		private void OnDestroy()
		{
			if (instance == this)
			{
				instance = null;
			}
		}

		public string GetText()
		{
			return font.text;
		}

		/// <summary>
		/// A new text also ends a timed message.
		/// </summary>
		public void SetText(string text)
		{
			if (message != null)
			{
				StopCoroutine(message);
				message = null;
			}
			font.text = text;
			font.Commit();
		}

		public void SetColor(Color color)
		{
			font.topColor = color;
			font.botColor = color;
			font.Commit();
		}

		public bool GetFontActive()
		{
			return font.enabled;
		}

		public void SetFontActive(bool active)
		{
			font.enabled = active;
		}

		/// <summary>
		/// Shows the text in the colour for duration seconds, then clears and hides it.
		/// </summary>
		public void SetMessage(Color color, string text, float duration)
		{
			SetText(text);
			SetColor(color);
			SetFontActive(true);
			message = HideMessage(duration);
			StartCoroutine(message);
		}

		private IEnumerator HideMessage(float duration)
		{
			yield return new WaitForSeconds(duration);
			message = null;
			SetText(string.Empty);
			SetFontActive(false);
		}
	}
}
