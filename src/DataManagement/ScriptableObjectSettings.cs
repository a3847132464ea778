/*
 * Base for settings assets kept under Resources/Configuration, giving subclasses an editor asset
 * path and a typed loader.
 */
using UnityEngine;

namespace DataManagement
{
    public class ScriptableObjectSettings : ScriptableObject
    {
        protected static readonly string SettingsDirectory = "Configuration/";
        protected static string DirectoryPath { get { return "Assets/Resources/" + SettingsDirectory; } }

        /// <summary>
        /// Paths are joined directly, so subdirectory "Audio/" with fileName "Main" loads
        /// "Configuration/Audio/Main"; subdirectory must carry its own trailing '/'.
        /// </summary>
        protected static T LoadSettingsResource<T>(string fileName, string subdirectory) where T: ScriptableObjectSettings
        {
            return Resources.Load(SettingsDirectory + subdirectory + fileName) as T;
        }
    }
}
