using UnityEngine;

namespace ParkingGame.Levels
{
	/// <summary>
	/// Holds the scenery (the static surroundings of the levels): one prefab instance under
	/// Resources/Prefabs/Sceneries/, replaced when another scenery is loaded.
	/// </summary>
	public class SceneryDataManager
	{
		public static readonly string sceneryResourcePath = "Prefabs/Sceneries/";

		private static SceneryDataManager instance;

		public static SceneryDataManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new SceneryDataManager();
				}
				return instance;
			}
		}

		private GameObject scenery;

		public void LoadScenery(string sceneryName)
		{
			if (scenery != null)
			{
				Object.Destroy(scenery);
			}
			GameObject prefab = Resources.Load(sceneryResourcePath + sceneryName) as GameObject;
			if (prefab != null)
			{
				scenery = Object.Instantiate(prefab);
				scenery.name = prefab.name;
			}
			else
			{
				Debug.LogWarning("Scenery not found " + sceneryName);
			}
		}

		public NestedLevelElement[] GetAllElements()
		{
			if (scenery == null)
			{
				return new NestedLevelElement[0];
			}
			return scenery.GetComponentsInChildren<NestedLevelElement>(true);
		}
	}

	/// <summary>
	/// The Unity scene a level loaded instead of a scenery prefab; none in this game's levels.
	/// </summary>
	public static class UnitySceneManager
	{
		public static string LastLoadedScene { get; private set; }
	}
}
