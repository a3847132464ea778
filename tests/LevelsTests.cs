/*
 * Tests level listing and ordering, per-mode config overrides of the level choice, the element
 * parameter round trip through LevelData, the data stores and level unlocking. Several tests point
 * Resources.Root at this instance's temp folder, which WriteResource fills. UseLevelFolder copies
 * the shipped GameConfiguration into it and writes an empty LevelData for each level named. The
 * order test restores the root and the Career config in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DataManagement;
using Hints;
using ParkingGame;
using ParkingGame.GameConfiguration;
using ParkingGame.Gameplay;
using ParkingGame.Levels;
using ParkingGame.Scoring;
using ParkingGame.Waypoints;
using Settings;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Level data, level order, element parameters and the data stores.
/// </summary>
public class LevelsTests : SceneTest
{
	/// <summary>
	/// xUnit builds a new instance for each test, so each test writes into its own temp folder.
	/// </summary>
	private readonly string root = Directory.CreateTempSubdirectory("parking-res").FullName;

	private void WriteResource(string path, byte[] bytes)
	{
		string file = Path.Combine(root, path);
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllBytes(file, bytes);
	}

	/// <summary>
	/// A temporary Resources folder with the shipped config and levels of two modes plus a step.
	/// </summary>
	private void UseLevelFolder(params string[] levelFiles)
	{
		// The shipped config files are copied so that config loads keep working after
		// Resources.Root moves to the temp folder.
		foreach (string config in Directory.GetFiles(Path.Combine(Resources.Root, "GameConfiguration")))
		{
			WriteResource("GameConfiguration/" + Path.GetFileName(config), File.ReadAllBytes(config));
		}
		foreach (string level in levelFiles)
		{
			// An empty LevelData is enough for a file to count as a level in the lists.
			WriteResource("Levels/" + level + ".bytes", Serializer.Serialize(new LevelData()));
		}
		Resources.Root = root;
	}

	// Level lists per mode (steps after them), next level then next mode in the configured
	// order, and the mode's configured levels without their steps.
	[Fact]
	public void LevelOrderWalksLevelsThenModes()
	{
		// The files are written out of order. Sorting puts level10 after level02, and the step
		// lives in the steps folder.
		UseLevelFolder("Career/level02", "Career/level01", "Career/level10", "Sandbox/level01", "steps/level01_a");
		// Career.xml is overwritten so that the mode configures level01, its step level01_a, and
		// level02, but not level10.
		WriteResource("GameConfiguration/Career.xml", System.Text.Encoding.UTF8.GetBytes(
			"<GameModeConfig><LevelsConfig><ModeLevelConfig Name=\"level01\"/><ModeLevelConfig Name=\"level01_a\"/>" +
			"<ModeLevelConfig Name=\"level02\"/></LevelsConfig></GameModeConfig>"));
		GameMode[] order = GameConfigDataManager.Instance.Config.GameModeOrder;
		GameConfigDataManager.Instance.Config.GameModeOrder = new[] { GameMode.Career, GameMode.Sandbox };
		try
		{
			// The list is sorted by name. Steps are left out unless the flag is true, and are then
			// appended at the end.
			Assert.Equal(new[] { "level01", "level02", "level10" }, LevelDataManager.Instance.GetLevelList(GameMode.Career));
			Assert.Equal(new[] { "level01", "level02", "level10", "level01_a" }, LevelDataManager.Instance.GetLevelList(GameMode.Career, true));

			GameManager manager = new GameObject("GameManager").AddComponent<GameManager>();
			GameSettings.Instance.levelSettings.GameMode = GameMode.Career;
			// The configured levels without their step are level01 and level02. level10 is absent
			// because Career.xml does not name it.
			Assert.Equal(new[] { "level01", "level02" }, ListManager.levelsWithousSubs.Select(x => x.Key).OrderBy(x => x));

			GameMode mode = GameMode.Career;
			// After index 0 comes level02 in the same mode. After index 2, the last Career level,
			// the next is Sandbox level01, and mode is updated through ref.
			Assert.Equal("level02", manager.GetNextLevelName(ref mode, 0));
			Assert.Equal(GameMode.Career, mode);
			Assert.Equal("level01", manager.GetNextLevelName(ref mode, 2));
			Assert.Equal(GameMode.Sandbox, mode);
			// Sandbox is last in the order, so there is no next mode and -1 is returned.
			Assert.Equal((GameMode)(-1), manager.GetNextMode(GameMode.Sandbox));
		}
		finally
		{
			// The root is restored before Career is reloaded, so the config holds the shipped
			// Career file again rather than the overwritten copy.
			GameConfigDataManager.Instance.Config.GameModeOrder = order;
			Resources.Root = Path.Combine(RepoRoot, "Assets", "Resources");
			GameConfigDataManager.Instance.LoadGameModeConfig(GameMode.Career);
		}
	}

	// The player's choice raises its events; a mode change loads the mode's config, whose
	// level entry, then mode values, come before the stored scenery and vehicle.
	[Fact]
	public void LevelChoiceReadsModeConfigOverrides()
	{
		LevelSettings settings = new LevelSettings();
		List<object> events = new List<object>();
		settings.GameModeChanged += x => events.Add(x);
		settings.VehicleTypeChanged += x => events.Add(x);

		// In Sandbox, level01 keeps the vehicle and scenery that were set explicitly.
		settings.GameMode = GameMode.Sandbox;
		settings.LevelName = "level01";
		settings.VehicleType = VehicleType.Quad;
		settings.SceneryName = "Harbour";
		Assert.Equal(VehicleType.Quad, settings.VehicleType);
		Assert.Equal("Harbour", settings.SceneryName);

		// In Career, level01's entry gives ClassicAmerican and the mode gives Beach. A level
		// without an entry falls back to the stored Quad.
		settings.GameMode = GameMode.Career;
		Assert.Equal(VehicleType.ClassicAmerican, settings.VehicleType);
		Assert.Equal("Beach", settings.SceneryName);
		settings.LevelName = "not_configured";
		Assert.Equal(VehicleType.Quad, settings.VehicleType);
		// Only the explicit assignments raise events. The vehicle values that come from the Career
		// config add none.
		Assert.Equal(new object[] { GameMode.Sandbox, VehicleType.Quad, GameMode.Career }, events);
	}

	/// <summary>
	/// Each element type and the field names compared after the round trip. TriggerZoneFinish lists
	/// none, so only its pose and collider are compared.
	/// </summary>
	private static readonly (Type type, string[] fields)[] Elements =
	{
		(typeof(Checkpoint), new[] { "checkpointTime", "requiredPrecision", "isStepEnd", "textOffset" }),
		(typeof(EmergencyCheckpoint), new[] { "maxRequiredVelocity", "actionSpeed", "isStepEnd" }),
		(typeof(BoatZoneFinish), new[] { "hasNextStep" }),
		(typeof(FollowVehicleFinish), new[] { "trafficGroupID", "minDistance", "minDistanceWarning", "maxDistance",
			"maxDistanceWarning", "lostVisibilityTimer", "warningZoneTimer", "gameFinishType" }),
		(typeof(TriggerZoneFinish), new string[0]),
		(typeof(Binoculars), new[] { "maxXAngle", "maxYAngle", "rotationDampening" }),
		(typeof(EndGameTriggerSwitcher), new[] { "switchTo", "steeringToTrigger", "changeTriggerTimeTo" }),
		(typeof(Fire), new[] { "size" }),
		(typeof(DownTimer), new[] { "isTsunamiTimer" }),
		(typeof(HintsTrigger), new[] { "hintNumber" }),
		(typeof(HumanAnimatorController), new[] { "mode" }),
	};

	private static string Text(object value)
	{
		if (value is Vector3 v)
		{
			// Three decimals absorb float noise from the round trip. Rotations are compared as
			// Euler angles.
			return $"{v.x:F3} {v.y:F3} {v.z:F3}";
		}
		return value is Quaternion q ? Text(q.eulerAngles) : value.ToString();
	}

	/// <summary>
	/// Shifts a value away from its prefab default, so a restored default cannot pass. Any other
	/// type is taken as an enum and gets its first member that differs; for an enum at its first
	/// member, that is the second.
	/// </summary>
	private static object Changed(object value)
	{
		switch (value)
		{
			case float f: return f + 1.25f;
			case int i: return i + 3;
			case bool b: return !b;
			case Vector3 v: return v + new Vector3(1.5f, 2.5f, -3.5f);
			default: return Enum.GetValues(value.GetType()).Cast<object>().First(x => !x.Equals(value));
		}
	}

	private static FieldInfo Field(Type type, string name)
	{
		// NonPublic is included because some of the listed fields are private.
		return type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
	}

	// What an element's parameters and pose amount to: its fields, transform and collider shapes.
	private static string State(LevelElement element, string[] fields)
	{
		Transform t = element.transform;
		List<string> state = fields.Select(f => f + "=" + Text(Field(element.GetType(), f).GetValue(element))).ToList();
		state.Add(Text(t.position) + "/" + Text(t.rotation) + "/" + Text(t.localScale));
		foreach (BoxCollider box in element.GetComponents<BoxCollider>())
		{
			// The collider center is compared only for EmergencyCheckpoint. The sphere radius is
			// compared only for HintsTrigger.
			state.Add(Text(box.size) + (element is EmergencyCheckpoint ? "/" + Text(box.center) : ""));
		}
		if (element is HintsTrigger)
		{
			state.Add(element.GetComponent<SphereCollider>().radius.ToString());
		}
		if (element is EmergencyCheckpoint emergency)
		{
			state.Add(Text(emergency.emergencyObject.position) + "/" + Text(emergency.emergencyObject.rotation) + "/" + Text(emergency.emergencyObject.localScale));
		}
		return string.Join("; ", state);
	}

	// A prefab as the level loader finds it under Prefabs/PerLevel/.
	private static GameObject Prefab(Type type, string path)
	{
		GameObject prefab = new GameObject(type.Name);
		// Components added to an inactive object defer Awake until activation, so emergencyObject
		// and visuals are already set when it runs.
		prefab.SetActive(false);
		if (type == typeof(BoatZoneFinish) || type == typeof(EmergencyCheckpoint))
		{
			prefab.AddComponent<BoxCollider>();
		}
		if (type == typeof(HintsTrigger) || type == typeof(TriggerZoneFinish))
		{
			prefab.AddComponent<SphereCollider>();
		}
		LevelElement element = (LevelElement)prefab.AddComponent(type);
		if (element is EmergencyCheckpoint emergency)
		{
			emergency.emergencyObject = new GameObject("Emergency").transform;
			emergency.emergencyObject.parent = prefab.transform;
		}
		if (element is BoatZoneFinish boat)
		{
			boat.visuals = new GameObject("Visuals");
			boat.visuals.AddComponent<ParticleWaypointVisual>();
			boat.visuals.transform.parent = prefab.transform;
		}
		// The prefab is registered under the elements resource path plus the given path, the same
		// key that LevelData.Elements uses below.
		Resources.Register(LevelDataManager.elementsResourcePath + path, prefab);
		prefab.SetActive(true);
		return prefab;
	}

	// Every element's saved parameters and pose go through LevelData and Serializer to
	// bytes, and the level loader restores them on a fresh instance of the element's prefab.
	[Fact]
	public void ElementParametersRoundTripThroughLevelData()
	{
		GameObject managers = new GameObject("Managers");
		// The managers the loaded elements work with are placed on one object.
		managers.AddComponent<GameManager>();
		managers.AddComponent<WaypointManager>();
		managers.AddComponent<ValvitixGhost.GhostManager>();
		// The folder name is unique, so these registrations do not collide with other prefabs.
		string folder = "Test" + Guid.NewGuid().ToString("N") + "/";
		LevelData level = new LevelData();
		Dictionary<Type, string> saved = new Dictionary<Type, string>();
		foreach (var (type, fields) in Elements)
		{
			LevelElement element = Object.Instantiate(Prefab(type, folder + type.Name)).GetComponent<LevelElement>();
			foreach (string name in fields)
			{
				FieldInfo field = Field(type, name);
				field.SetValue(element, Changed(field.GetValue(element)));
			}
			element.transform.position = new Vector3(3, 1, -7);
			element.transform.rotation = Quaternion.Euler(0, 45, 0);
			element.transform.localScale = new Vector3(2, 2, 2);
			foreach (BoxCollider box in element.GetComponents<BoxCollider>())
			{
				box.size = new Vector3(4, 3, 6);
				box.center = new Vector3(0, 1.5f, 0.5f);
			}
			foreach (SphereCollider sphere in element.GetComponents<SphereCollider>())
			{
				sphere.radius = 6.5f;
			}
			if (element is EmergencyCheckpoint emergency)
			{
				emergency.emergencyObject.position = new Vector3(1, 2, 3);
				emergency.emergencyObject.rotation = Quaternion.Euler(10, 20, 30);
				emergency.emergencyObject.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			}

			// The element's ElementSerializable captures the changed fields and pose. The state
			// string is recorded from the same instance.
			level.Elements[folder + type.Name] = new List<LevelElementSerializable> { element.ElementSerializable };
			saved[type] = State(element, fields);
			// The instance is destroyed immediately, so FindObjectOfType later finds only the
			// loaded copy.
			Object.DestroyImmediate(element.gameObject);
		}

		// The level goes through Serializer in both directions before loading, so only what
		// survives the bytes can match.
		LevelDataManager.Instance.LoadLevel(Serializer.Deserialize<LevelData>(Serializer.Serialize(level)));

		foreach (var (type, fields) in Elements)
		{
			Assert.Equal(saved[type], State((LevelElement)Object.FindObjectOfType(type), fields));
		}
	}

	// Saved data goes through the prefs agent; an old data file under IOUtils.DataPath is
	// moved into prefs on its first read.
	[Fact]
	public void DocsDataManagerSavesToPrefsAndMigratesOldFiles()
	{
		DocsDataManager docs = new DocsDataManager();
		docs.SaveData("Saves/new", new List<int> { 1, 2 });
		Assert.Equal(new List<int> { 1, 2 }, docs.LoadData<List<int>>("Saves/new"));
		// A key that was never saved loads as null.
		Assert.Null(docs.LoadData<List<int>>("Saves/none"));

		// The old file lives at IOUtils.DataPath plus the key plus ".txt".
		string oldFile = IOUtils.DataPath + "Saves/old.txt";
		Directory.CreateDirectory(Path.GetDirectoryName(oldFile));
		File.WriteAllBytes(oldFile, Serializer.Serialize(new List<int> { 7 }));
		// The first read returns the old file's data and deletes the file. The second read still
		// returns it, now from the prefs string.
		Assert.Equal(new List<int> { 7 }, docs.LoadData<List<int>>("Saves/old"));
		Assert.False(File.Exists(oldFile));
		Assert.Equal(new List<int> { 7 }, docs.LoadData<List<int>>("Saves/old"));
		Assert.False(string.IsNullOrEmpty(PlayerPrefs.GetString("Saves/old", "")));
	}

	public class TestSettings : ScriptableObjectSettings
	{
		public static TestSettings Load()
		{
			// A name of "Test" in "Game/" resolves to "Configuration/Game/Test", the key
			// registered in the test below.
			return LoadSettingsResource<TestSettings>("Test", "Game/");
		}
	}

	// The XML and binary resources managers read Resources text assets, and settings
	// assets load from Configuration/.
	[Fact]
	public void ResourcesManagersAndSettingsAssetsLoad()
	{
		// These read the shipped files: Career's scenery Beach, level01's vehicle ClassicAmerican,
		// and Career first in the mode order.
		GameModeConfig career = new XMLResourcesDataManager().LoadData<GameModeConfig>("GameConfiguration/Career");
		Assert.Equal("Beach", career.SceneryName);
		Assert.Equal(VehicleType.ClassicAmerican, career.LevelsConfig["level01"].VehicleType);
		Assert.Equal(GameMode.Career, new XMLResourcesDataManager().LoadData<GameConfig>("GameConfiguration/GameConfig").GameModeOrder[0]);

		LevelData level = new LevelData();
		level.Settings = new LevelSettings();
		level.Settings.TargetTime = 42;
		WriteResource("Levels/Career/stored.bytes", Serializer.Serialize(level));
		Resources.Root = root;
		// The level is read from Levels/Career/stored.bytes under the temp root. A level name with
		// no file gives null.
		Assert.Equal(42, LevelDataManager.Instance.GetLevelData("stored", GameMode.Career).Settings.TargetTime);
		Assert.Null(LevelDataManager.Instance.GetLevelData("missing", GameMode.Career));

		TestSettings settings = ScriptableObject.CreateInstance<TestSettings>();
		Resources.Register("Configuration/Game/Test", settings);
		Assert.Same(settings, TestSettings.Load());
	}

	// A passed (starred) level opens the next one when the scores are saved; the last opening
	// raises AllLevelsUnlocked.
	[Fact]
	public void SavingAPassedLevelUnlocksTheNext()
	{
		UseLevelFolder("Career/level01", "Career/level02", "Career/level03");
		LevelScoreDataManager scores = LevelScoreDataManager.Instance;
		List<int> unlocked = new List<int>();
		int allUnlocked = 0;
		Action<GameMode, GameDifficulty, VehicleType, int> onUnlocked = (m, d, v, i) => unlocked.Add(i);
		Action onAll = () => allUnlocked++;
		scores.LevelUnlocked += onUnlocked;
		scores.AllLevelsUnlocked += onAll;
		try
		{
			List<LevelScoreData> data = scores.LoadModeScores(GameMode.Career, GameDifficulty.Normal, VehicleType.Quad);
			// With no stars saved, only the first of the three levels is unlocked.
			Assert.Equal(new[] { LevelState.Unlocked, LevelState.Locked, LevelState.Locked }, data.Select(x => x.LevelState));

			// A best score without stars unlocks nothing.
			data[0].ScoreBest = 100;
			scores.SaveModeScores(data, GameMode.Career, GameDifficulty.Normal, VehicleType.Quad);
			Assert.Empty(unlocked);

			// One star on level 0 unlocks index 1 and raises LevelUnlocked with 1. Hard difficulty
			// keeps its own progress, so index 1 stays locked there.
			data[0].StarCount = 1;
			scores.SaveModeScores(data, GameMode.Career, GameDifficulty.Normal, VehicleType.Quad);
			data = scores.LoadModeScores(GameMode.Career, GameDifficulty.Normal, VehicleType.Quad);
			Assert.Equal(new[] { LevelState.Unlocked, LevelState.Unlocked, LevelState.Locked }, data.Select(x => x.LevelState));
			Assert.Equal(new[] { 1 }, unlocked);
			Assert.Equal(0, allUnlocked);
			Assert.Equal(LevelState.Locked, scores.LoadModeScores(GameMode.Career, GameDifficulty.Hard, VehicleType.Quad)[1].LevelState);

			// Stars on index 1 unlock index 2, the last level, which raises AllLevelsUnlocked
			// once.
			data[1].StarCount = 3;
			scores.SaveModeScores(data, GameMode.Career, GameDifficulty.Normal, VehicleType.Quad);
			Assert.Equal(new[] { 1, 2 }, unlocked);
			Assert.Equal(1, allUnlocked);
		}
		finally
		{
			// The handlers are removed because the scores manager is a shared instance that
			// outlives this test.
			scores.LevelUnlocked -= onUnlocked;
			scores.AllLevelsUnlocked -= onAll;
		}
	}
}
