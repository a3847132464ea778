using System.Collections;
using UnityEngine;

namespace ParkingGame.Gameplay
{
	/// <summary>
	/// Ends a step on an object: plays the object's animation, then loads the level's next step, or
	/// ends the level as finished when there is none.
	/// </summary>
	public class OnObjectAnimationPlayer : MonoBehaviour
	{
		public void CallAnimation()
		{
			StartCoroutine(PlayAnimationAndContinue());
		}

		private IEnumerator PlayAnimationAndContinue()
		{
			GameObjectAnimation objectAnimation = GetComponentInChildren<GameObjectAnimation>();
			if (objectAnimation != null)
			{
				objectAnimation.Play();
				while (objectAnimation.IsPlaying)
				{
					yield return null;
				}
			}

			if (GameManager.Instance.HasNextStep())
			{
				GameManager.Instance.LoadLevel(true);
			}
			else
			{
				GameManager.Instance.PlayEndGameAnimation(GameResult.Finished);
			}
		}
	}
}
