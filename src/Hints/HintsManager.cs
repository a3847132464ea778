using DataManagement;
using ParkingGame.Gameplay;

namespace Hints
{
    /// <summary>
    /// Shows the hints of the current level, read from the LevelHintAsset data shipped in Resources.
    /// </summary>
    public class HintsManager
    {
        public const string HintsPath = "Hints/LevelHints";

        private static HintsManager instance;

        public static HintsManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new HintsManager();
                }
                return instance;
            }
        }

        private readonly LevelHintAsset hints = new XMLResourcesDataManager().LoadData<LevelHintAsset>(HintsPath);

        /// <summary>
        /// Displays the hint numbered hintNumber (its step_number) of the level being played.
        /// </summary>
        public void ShowHint(int hintNumber)
        {
            string levelName = GameManager.Instance.CurrentLevelSettings.LevelName;
            LevelHint levelHint = hints.levelHints.Find(h => h.levelName == levelName);
            LevelHint.StepHint hint = levelHint == null ? null : levelHint.stepHints.Find(h => h.step_number == hintNumber);
            if (hint != null)
            {
                MessageDisplayManager.Instance.DisplayMessage(hint.hint_text);
            }
        }
    }
}
