using UnityEngine;

namespace ParkingGame.Gameplay
{
    /// <summary>
    /// A menu window, named after its menu. A window that asks the player something holds the answer
    /// in Accepted when it closes: Answer is what its buttons call. Each opening clears the answer.
    /// </summary>
    public class MenuWindow : MonoBehaviour
    {
        public bool Accepted { get; private set; }

        private void OnEnable()
        {
            Accepted = false;
        }

        public void Answer(bool accepted)
        {
            Accepted = accepted;
            MenuManager.Instance.CloseMenu(name);
        }
    }
}
