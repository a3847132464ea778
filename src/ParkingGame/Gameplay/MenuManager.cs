using System;
using System.Collections.Generic;
using UnityEngine;

namespace ParkingGame.Gameplay
{
    /// <summary>
    /// Opens and closes the menu windows by name. Each window is a child object made on its first
    /// opening and shown or hidden after that. Closing an open window raises MenuClosed with it.
    /// </summary>
    public class MenuManager : MonoBehaviour
    {
        public static MenuManager Instance { get; private set; }

        private readonly List<MenuWindow> windows = new List<MenuWindow>();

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

        /// <summary>
        /// The open window with this name, or null.
        /// </summary>
        public MenuWindow GetOpenMenu(string menuName)
        {
            return windows.Find(w => w.name == menuName && w.gameObject.activeSelf);
        }

        public void OpenMenu(string menuName)
        {
            MenuWindow window = windows.Find(w => w.name == menuName);
            if (window == null)
            {
                GameObject windowObject = new GameObject(menuName);
                windowObject.transform.parent = transform;
                window = windowObject.AddComponent<MenuWindow>();
                windows.Add(window);
            }
            window.gameObject.SetActive(true);
            OnMenuOpened(window);
        }

        public void CloseMenu(string menuName)
        {
            MenuWindow window = GetOpenMenu(menuName);
            if (window != null)
            {
                window.gameObject.SetActive(false);
                OnMenuClosed(window);
            }
        }

        public event Action<MenuWindow> MenuOpened;

        private void OnMenuOpened(MenuWindow window)
        {
            if (MenuOpened != null)
            {
                MenuOpened(window);
            }
        }

        public event Action<MenuWindow> MenuClosed;

        private void OnMenuClosed(MenuWindow window)
        {
            if (MenuClosed != null)
            {
                MenuClosed(window);
            }
        }
    }
}
