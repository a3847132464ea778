/*
 * Loads level layouts from binary resources and spawns their elements as copies of prefabs found
 * under Resources. A level load clears the earlier elements, raises the started event, spawns each
 * serialized element through the LoadLevelElement overloads and raises the finished event. Prefabs
 * for ordinary elements are cached by path, while any path ending in "/Car" is swapped for a
 * vehicle prefab chosen from the vehicle type and the difficulty in GameSettings. The last loaded
 * LevelData is kept so that ReloadVehicle can spawn the vehicle again later. Level names are
 * listed per game mode, with the optional steps folder added after them.
 */
using DataManagement;
using Performance;
using Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ParkingGame.Levels
{
    public class LevelDataManager : BinaryResourcesDataManager
    {
        public static readonly string vehiclePlacementID = "/Car";
        public static readonly string elementsResourcePath = @"Prefabs/PerLevel/";
        public static readonly string carFolder = @"Vehicles/";
        public static readonly string levelsResourceFolder = "Levels";

        // instances of "single" level elements
        private Dictionary<string, LevelElement> elementInstances = new Dictionary<string, LevelElement>();
        private LevelElement vehicleElement = null;


        // Local list of currently loaded elements
        private List<LevelElement> currentLevelElements = new List<LevelElement>();

        private static LevelDataManager instance;
        /// <summary>
        /// Created on first access, so every caller shares one manager, its prefab cache and
        /// LastLoadedLevelData.
        /// </summary>
        public static LevelDataManager Instance {
            get {
                if (instance == null) {
                    instance = new LevelDataManager();
                }

                return instance;
            }
        }

        public LevelData LastLoadedLevelData {
            get; set;
        }

        public LevelDataManager() : base() {
        }

        public LevelSettings LoadLevel(string levelName, GameMode gameMode)
        {
            return LoadLevel(levelName, gameMode, Settings.GameSettings.Instance.levelSettings.VehicleType, false);
        }

        /// <summary>
        /// When step is true the level is read from the shared steps folder instead of the folder
        /// for the game mode.
        /// </summary>
        public LevelSettings LoadLevel(string levelName, GameMode gameMode, VehicleType carType, bool step = false)
        {
            if (step == false)
            {
                return LoadLevel(GetLevelData(levelName, gameMode), carType);
            }
            else
            {
                return LoadLevel(GetLevelData(levelName, gameMode,  true), carType);
            }
        }

        public LevelSettings LoadLevel(LevelData levelData, VehicleType? carType = null)
        {
            // This is set before the null check, so loading a missing level also clears what
            // ReloadVehicle would use.
            LastLoadedLevelData = levelData;

            if (levelData == null)
            {
                return null;
            }

            // Listeners hear the start before the old elements are cleared. The finished event
            // fires only after every element has been attempted, including any skipped or missing
            // ones.
            OnLevelLoadingStarted();

            currentLevelElements.Clear();

            LevelElementManager.Instance.ClearElements();

            // After the clears above, assets from the previous level that nothing references any
            // more can be freed.
            Resources.UnloadUnusedAssets();

            // load level elements
            foreach (var pathAndElement in levelData.Elements)
            {
                foreach (var element in pathAndElement.Value)
                {
                    // The key is the prefab path and each value holds every placement of that
                    // prefab, so one cached prefab can be spawned many times.
                    LoadLevelElement(element, pathAndElement.Key, carType);
                }
            }
            OnLevelLoadingFinished();

            return levelData.Settings;
        }

        private LevelElement LoadLevelElementInstance(string elementPath, VehicleType? carType)
        {
            LevelElement instance;

            // The vehicle path from the level data is replaced by one built from the requested
            // (else the current) vehicle type and the current difficulty. It is not cached, so a
            // changed vehicle choice takes effect on the next load.
            if (IsCarPath(elementPath))
            {
                elementPath = CreateVehiclePath(carType ?? GameSettings.Instance.levelSettings.VehicleType, GameSettings.Instance.levelSettings.GameDifficulty);

                instance = CreateElementInstance(elementPath);
            }
            else
            {
                // The prefab asset is cached, not a scene object. The next overload makes a copy
                // of it for each placement.
                if(!elementInstances.TryGetValue(elementPath, out instance))
                {
                    LevelElement element = CreateElementInstance(elementPath);
                    elementInstances[elementPath] = element;

                    instance = element;
                }
            }

            return instance;
        }

        private LevelElement LoadLevelElement(LevelElementSerializable element, string elementPath, VehicleType? carType)
        {
            // The performance filter applies only in play mode. Outside it, every element is
            // spawned whatever its minimum class.
            if(Application.isPlaying)
            {
                if (element.ElementParameters != null)
                {   
                    if (element.ElementParameters.ContainsKey(LevelElementParameters.MinimumPerformanceClass))
                    {
                        DevicePerformanceClass minPerfomanceClass = (DevicePerformanceClass)element.ElementParameters[LevelElementParameters.MinimumPerformanceClass];

                        // The element is skipped, with null returned, when this device's class is
                        // at or below the element's required minimum.
                        if (DevicePerformance.Instance.ClassSlowerEqual(minPerfomanceClass))
                        {
                            return null;
                        }
                    }
                }
            }

            // The path from the level data is passed on, not the rebuilt vehicle path. A spawned
            // vehicle therefore keeps a path ending in "/Car" that IsCarPath and DestroyVehicle
            // can match.
            return LoadLevelElement(element, LoadLevelElementInstance(elementPath, carType), elementPath);
        }

        private LevelElement LoadLevelElement(LevelElementSerializable element, LevelElement currentElementInstace, string elementPath)
        {
            if (currentElementInstace != null)
            {
                LevelElement newElement = UnityEngine.Object.Instantiate(currentElementInstace);
                // Instantiate would add a "(Clone)" suffix. Restoring the prefab's name keeps
                // spawned objects named like their prefab.
                newElement.name = currentElementInstace.name;
                newElement.ElementSerializable = element;
                newElement.elementPath = elementPath;
                currentLevelElements.Add(newElement);
                return newElement;
            }
            else
            {
                Debug.LogWarning("Element instance not found " + elementPath);
            }

            return null;
        }

        /// <summary>
        /// Spawns one element at a default TransformValue. For a vehicle path, the difficulty comes
        /// from GameSettings, and the vehicleType argument picks the type.
        /// </summary>
        public LevelElement LoadLevelElement(string elementPath, GameDifficulty gameDifficulty, VehicleType vehicleType)
        {
            LevelElementSerializable element = new LevelElementSerializable();
            element.TransformValue = new TransformValue();
            return LoadLevelElement(element, elementPath, vehicleType);
        }

        private LevelElement CreateElementInstance(string elementPath)
        {
            // The lookup is rooted at Prefabs/PerLevel/, so "Vehicles/T/D/Car" loads from
            // Prefabs/PerLevel/Vehicles/T/D/Car.
            UnityEngine.Object prefab = Resources.Load(elementsResourcePath + elementPath);
            if(prefab != null)
            {
                return (prefab as GameObject).GetComponent<LevelElement>();
            }
            Debug.LogWarning("Element not found at " + elementPath);
            return null;
        }

        /// <summary>
        /// Spawns the vehicle from the first level-data key ending in "/Car", using that key's
        /// first placement and a fresh prefab for the current settings. It does not remove a
        /// vehicle already present; DestroyVehicle does that. It also skips the performance check.
        /// </summary>
        public LevelElement ReloadVehicle()
        {
            if (LastLoadedLevelData == null)
            {
                return null;
            }

            foreach(var elementPair in LastLoadedLevelData.Elements)
            {
                string elementPath = elementPair.Key;

                if (IsCarPath(elementPath))
                {
                    string newCarPath = CreateVehiclePath(GameSettings.Instance.levelSettings.VehicleType, GameSettings.Instance.levelSettings.GameDifficulty);

                    return LoadLevelElement(LastLoadedLevelData.Elements[elementPath][0], CreateElementInstance(newCarPath), newCarPath);
                }
            }
            
            return null;
        }

        public void DestroyVehicle()
        {
            // Searches LevelElementManager's elements rather than the local list, and destroys
            // only the first vehicle it finds.
            foreach(LevelElement element in LevelElementManager.Instance.Elements)
            {
                if (IsCarPath(element.elementPath))
                {
                    DestroyLevelElement(element);

                    return;
                }
            }
        }

        

        private string CreateVehiclePath(VehicleType vehicleType, GameDifficulty gameDifficulty)
        {
            // For vehicle type T and difficulty D this gives "Vehicles/T/D/Car". That ends in
            // vehiclePlacementID, so IsCarPath also treats rebuilt vehicle paths as vehicles.
            return carFolder + vehicleType.ToString() + "/" + gameDifficulty.ToString() + "/" + "Car";
        }

        public bool IsCarPath(string elementPath)
        {
            return elementPath.EndsWith(vehiclePlacementID);
        }


        public void DestroyLevelElement(LevelElement element)
        {
            currentLevelElements.Remove(element);            
            // Unity destroys the object at the end of the frame, but it leaves the local list at
            // once.
            UnityEngine.Object.Destroy(element.gameObject);
        }

        public LevelData GetLevelData(string levelName, GameMode mode, bool loadStep = false)
        {
            if (loadStep == false)
            {
                return LoadData<LevelData>(CreateDataPath(levelName, mode));
            }
            else
            {
                return LoadData<LevelData>(CreateDataPath(levelName, mode, true));
            }
        }

        private string CreateDataPath(string levelName, GameMode gameMode, bool loadStep = false)
        {
            if (loadStep == false)
            {
                // For example, level L in mode M reads "Levels/M/L". Step levels read
                // "Levels/steps/L" for any mode.
                return levelsResourceFolder + "/" + gameMode.ToString() + "/" + levelName;
            }
            else
            {
                return levelsResourceFolder + "/" + "steps" + "/" + levelName;
            }
        }

        Dictionary<GameMode, string[]> levelListCache = new Dictionary<GameMode, string[]>();

        public string[] GetLevelList(GameMode gameMode, bool showSteps = false)
        {
            // Every asset in the mode folder is loaded on each call, and the names are sorted
            // alphabetically.
            UnityEngine.Object[] levels = Resources.LoadAll(levelsResourceFolder + "/" + gameMode.ToString());

            string[] levelList = levels.Select(x => x.name).OrderBy(x => x).ToArray();


            if (showSteps)
            {
                UnityEngine.Object[] levelSteps = Resources.LoadAll(levelsResourceFolder + "/" + "steps" + "/");
                string[] levelStepsList = levelSteps.Select(x => x.name).OrderBy(x => x).ToArray();

                // Step names are sorted on their own and placed after all regular level names.
                levelList = levelList.Concat(levelStepsList).ToArray();
            }

            levelListCache[gameMode] = levelList;

            return levelList;
        }

        public event System.Action LevelLoadingStarted;

        private void OnLevelLoadingStarted()
        {
            if(LevelLoadingStarted != null)
            {
                LevelLoadingStarted();
            }
        }

        public event System.Action LevelLoadingFinished; 

        private void OnLevelLoadingFinished()
        {
            if (LevelLoadingFinished != null)
            {
                LevelLoadingFinished();
            }
        }
    }
}
