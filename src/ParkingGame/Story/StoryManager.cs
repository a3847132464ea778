using System;
using System.Collections;
using ParkingGame.Gameplay;
using ParkingGame.Levels;
using UnityEngine;

namespace ParkingGame.Story
{
    /// <summary>
    /// Plays the story of a level that has a StoryLevelElement: its start dialog after loading, its
    /// end dialog after a finish, and the level-failed animation after a failure. A dialog is the
    /// menu window named after its type ("StartDialog", "EndDialog") that the player closes; the
    /// animation runs failedAnimationDuration seconds. Each raises DialogFinished when it is over.
    /// </summary>
    public class StoryManager : MonoBehaviour
    {
        public enum DialogType
        {
            Start,
            End
        }

        public static StoryManager Instance { get; private set; }

        public float failedAnimationDuration = 2f;

        private string dialogName;

        public bool HasStartStory
        {
            get { return FindObjectOfType<StoryLevelElement>() != null; }
        }

        public bool HasEndStory
        {
            get { return FindObjectOfType<StoryLevelElement>() != null; }
        }

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void PlayDialog(DialogType type)
        {
            dialogName = type + "Dialog";
            MenuManager.Instance.MenuClosed += HandleMenuClosed;
            MenuManager.Instance.OpenMenu(dialogName);
        }

        private void HandleMenuClosed(MenuWindow window)
        {
            if (window.name == dialogName)
            {
                MenuManager.Instance.MenuClosed -= HandleMenuClosed;
                OnDialogFinished();
            }
        }

        public void PlayLvlFailedAnimation()
        {
            StartCoroutine(LvlFailedAnimation());
        }

        private IEnumerator LvlFailedAnimation()
        {
            yield return Util.WaitForGameSeconds(failedAnimationDuration);
            OnDialogFinished();
        }

        public event Action DialogFinished;

        private void OnDialogFinished()
        {
            if (DialogFinished != null)
            {
                DialogFinished();
            }
        }
    }
}
