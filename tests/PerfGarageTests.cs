/*
 * Tests device-performance classing, performance-gated objects, name labels, per-vehicle mission
 * counters and small visual components against the engine host. Singletons such as
 * DevicePerformance and AndroidQualityChangeManager are rebuilt through reflection so each first
 * use reads remote config and PlayerPrefs again. Store purchases are simulated by writing into
 * StoreManager's private purchased set and raising its private success callback, and Dispose
 * empties that set before the base reset.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AndroidTools;
using Garage;
using IAP;
using ParkingGame;
using ParkingGame.Levels;
using ParkingGame.Scoring;
using Performance;
using Settings;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Device performance, garage labels and mission counts, visual helpers.
/// </summary>
public class PerfGarageTests : SceneTest
{
    [Fact]
    public void QualityManager_ReadsRemoteValuesAndTakesMeasuredOrSavedClass()
    {
        // The remote slow limit lies above this machine's memory, so it counts as slow.
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "RemoteConfig.txt"),
            "MIN_FPS_TO_CHANGE_QUALITY=50\nRAM_MEMORY_TO_SLOW_PERFORMANCE=" + (SystemInfo.systemMemorySize + 1) + "\nRAM_MEMORY_TO_MEDIUM_PERFORMANCE=lots\n");
        // The config file is written before FirstUse, so the fresh quality manager reads these
        // three values on creation.
        DevicePerformance device = FirstUse();
        AndroidQualityChangeManager quality = AndroidQualityChangeManager.Instance;
        Assert.True(quality.isInitialized);
        Assert.Equal(50f, quality.minFPSToChangeQuality);
        Assert.Equal(2200, quality.RAM_MemoryToMediumPerformance); // not a number: default kept
        Assert.Equal(DevicePerformanceClass.Slow, device.PerformanceClass);
        Assert.Equal(0, PlayerPrefs.GetInt("QualitySelected", -1)); // slow device: quality 0 saved
        device.SetPerformanceClass(DevicePerformanceClass.Medium); // later changes are followed and saved
        Assert.Equal(2, PlayerPrefs.GetInt("QualitySelected"));

        PlayerPrefs.SetInt("QualitySelected", 4); // a saved quality wins over the measured class
        Assert.Equal(DevicePerformanceClass.Fast, FirstUse().PerformanceClass);
        Assert.Equal(600, Shader.globalMaximumLOD);
    }

    /// <summary>The device as the game first uses it, with a new quality manager.</summary>
    private static DevicePerformance FirstUse()
    {
        // Clearing both private static instance fields makes the next Instance access build new
        // objects; DevicePerformance.Instance is read only after both are cleared.
        foreach (System.Type type in new[] { typeof(DevicePerformance), typeof(AndroidQualityChangeManager) })
            type.GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        return DevicePerformance.Instance;
    }

    [Fact]
    public void ObjectsAndLevelElementsFollowTheDeviceClass()
    {
        // The class is set before the components exist, so they see Medium_Slow when they first
        // run on the step below.
        DevicePerformance.Instance.SetPerformanceClass(DevicePerformanceClass.Medium_Slow);
        var offUpToMedium = new GameObject("a").AddComponent<SetActiveBasedOnDevicePerformance>();
        offUpToMedium.performance = DevicePerformanceClass.Medium;
        var offUpToSlow = new GameObject("b").AddComponent<SetActiveBasedOnDevicePerformance>();
        // One step lets both components run and apply their active state; the one given a Medium
        // threshold is hidden on this Medium_Slow device, while the one left at its default field
        // stays active.
        EngineHost.Step();
        Assert.False(offUpToMedium.gameObject.activeSelf);
        Assert.True(offUpToSlow.gameObject.activeSelf);

        var prefab = new GameObject("Tree");
        prefab.SetActive(false); // no Awake: the prefab is no level element of the scene
        prefab.AddComponent<LevelElement>();
        // Registered under the elements resource path, so the level loader can find the prefab by
        // the key PerfTree used below.
        Resources.Register(LevelDataManager.elementsResourcePath + "PerfTree", prefab);
        prefab.SetActive(true);
        LevelData level = new LevelData();
        // Three instances of the same element, each with a different minimum class, so the
        // device's Medium_Slow class decides which of them the loader keeps.
        level.Elements["PerfTree"] = new[] { DevicePerformanceClass.Medium_Slow, DevicePerformanceClass.Slow, DevicePerformanceClass.Medium }
            .Select(c => new LevelElementSerializable { TransformValue = new TransformValue(),
                ElementParameters = new Dictionary<object, object> { { LevelElementParameters.MinimumPerformanceClass, c } } }).ToList();
        LevelDataManager.Instance.LoadLevel(level);
        Assert.Single(Object.FindObjectsOfType<LevelElement>()); // only the one above the device's class
    }

    [Fact]
    public void GarageAndLevelLabelsShowTheirNames()
    {
        var car = new GameObject("car");
        car.AddComponent<Label>();
        car.AddComponent<SetCarRealName>().vehicle = VehicleType.Quad;
        var garage = new GameObject("garage");
        garage.AddComponent<Label>();
        garage.AddComponent<SetGarageVehicleName>();
        var level = new GameObject("level");
        level.AddComponent<Label>();
        level.AddComponent<SetLevelName>();
        // Mode and level name must be set before BuildScene, since the level label and the garage
        // vehicle label come from the level being loaded.
        GameSettings.Instance.levelSettings.GameMode = GameMode.Career;
        GameSettings.Instance.levelSettings.LevelName = "level01";
        GameHost.Output = TextWriter.Null;
        GameHost.RegisterPrefabs();
        GameHost.BuildScene();
        // Waits up to 10 s of engine time for the level label; level01 is expected to read as 1.
        Assert.True(EngineHost.RunUntil(() => level.GetComponent<Label>().Text == "1", 10));
        Assert.Equal("QUAD BIKE PATROL", car.GetComponent<Label>().Text);
        Assert.Equal("LIFE GUARD PICKUP", garage.GetComponent<Label>().Text); // the level's vehicle
        // No step runs between this assignment and the check below, so the garage label is
        // expected to follow the config's current vehicle at once.
        GarageConfigDataManager.Instance.Config.CurrentVehicleType = VehicleType.RIB;
        Assert.Equal("RIB RESCUE BOAT", garage.GetComponent<Label>().Text);
    }

    private static MissionCountForSpecifiedVehicle Counter(VehicleType type)
    {
        // The object's GarageVehicleTypeID tells the counter which vehicle's missions and purchase
        // to show; the sprite text and the two state objects are its outputs.
        var go = new GameObject(type.ToString());
        go.AddComponent<GarageVehicleTypeID>().vehicleType = type;
        var count = go.AddComponent<MissionCountForSpecifiedVehicle>();
        count.spriteText = new GameObject("text").AddComponent<exSpriteFont>();
        count.stateLocked = new GameObject("locked");
        count.stateUnlocked = new GameObject("unlocked");
        return count;
    }

    private static void AssertShows(MissionCountForSpecifiedVehicle count, bool locked, string text)
    {
        // Exactly one of the two state objects is active; the count text is only checked when
        // unlocked, since a locked counter's text is not expected to matter.
        Assert.Equal(locked, count.stateLocked.activeSelf);
        Assert.Equal(!locked, count.stateUnlocked.activeSelf);
        if (!locked) Assert.Equal(text, count.spriteText.text);
    }

    [Fact]
    public void MissionCountShowsPassedLevelsOrTheLockUntilBought()
    {
        // Five career levels, level01 to level05, make the denominator 5.
        string levels = string.Concat(Enumerable.Range(1, 5).Select(i => "<ModeLevelConfig Name=\"level0" + i + "\" />"));
        Resources.Register("GameConfiguration/Career", new TextAsset("<GameModeConfig><LevelsConfig>" + levels + "</LevelsConfig></GameModeConfig>"));
        for (int i = 2; i <= 5; i++) Resources.Register("Levels/Career/level0" + i, new TextAsset("") { name = "level0" + i });
        LevelSettings settings = GameSettings.Instance.levelSettings;
        settings.GameDifficulty = GameDifficulty.Normal;
        settings.GameMode = GameMode.Career;
        // Only level01 gets three stars, and only for Normal with ClassicAmerican, so that counter
        // reads 1/5 on Normal and 0/5 on Hard.
        List<LevelScoreData> scores = LevelScoreDataManager.Instance.LoadModeScores(GameMode.Career, GameDifficulty.Normal, VehicleType.ClassicAmerican);
        scores[0].StarCount = 3;
        LevelScoreDataManager.Instance.SaveModeScores(scores, GameMode.Career, GameDifficulty.Normal, VehicleType.ClassicAmerican);

        var free = Counter(VehicleType.ClassicAmerican);
        var paid = Counter(VehicleType.Princes);
        EngineHost.Step();
        // ClassicAmerican is expected to be free, so it is unlocked without any purchase.
        AssertShows(free, false, "1/5");
        AssertShows(paid, true, null); // billing answers unpaid
        // The checks run straight after the setting changes, with no step, so the counters are
        // expected to follow difficulty and purchases as soon as they change.
        settings.GameDifficulty = GameDifficulty.Hard;
        AssertShows(free, false, "0/5");
        Purchase(IAPItemID.iap_princes);
        AssertShows(paid, false, "0/5");
        settings.GameDifficulty = GameDifficulty.Normal;
        AssertShows(free, false, "1/5");
    }

    // Billing answers unpaid; only this test code records a purchase, and takes it back afterwards.
    private static void Purchase(IAPItemID item)
    {
        Purchased.Add(item);
        // The success callback is read from StoreManager's private field as it stands and raised
        // with the item's enum name, as the store would after a real purchase; with no subscriber
        // it does nothing.
        var success = (System.Action<string>)typeof(StoreManager).GetField("InAppPurchuaseSuccess", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(StoreManager.Instance);
        success?.Invoke(item.ToString());
    }

    private static HashSet<IAPItemID> Purchased =>
        (HashSet<IAPItemID>)typeof(StoreManager).GetField("purchased", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(StoreManager.Instance);

    public override void Dispose()
    {
        // The purchased set is emptied before the base reset so a later test again starts with
        // nothing bought.
        Purchased.Clear();
        base.Dispose();
    }

    [Fact]
    public void WaveTrail_BuildsTrailMeshFromPathAndDropsOldSections()
    {
        var go = new GameObject("trail");
        go.AddComponent<MeshFilter>();
        go.AddComponent<WaveTrail>();
        // Five steps at z 0 to 4 give five sections: 5 × 2 edge vertices = 10, and 4 quads between
        // them × 2 triangles × 3 indices = 24.
        for (int i = 0; i < 5; i++) { go.transform.position = new Vector3(0, 0, i); EngineHost.Step(); }
        Mesh mesh = go.GetComponent<MeshFilter>().mesh;
        Assert.Equal(10, mesh.vertices.Length);
        Assert.Equal(24, mesh.triangles.Length);
        // The -4 matches the first position, z 0, seen from the last, z 4.
        Assert.Equal(new Vector3(1, 0, -4), mesh.vertices[0]); // oldest section, endWidth 2, to the object's left
        Assert.True(mesh.colors[0].a < mesh.colors[9].a && mesh.uv[0].x > mesh.uv[9].x); // the oldest end fades
        // With no movement for 2.5 s, old sections expire until a single one is left, and one
        // section cannot form a quad.
        EngineHost.Run(2.5f); // standing still: sections older than time go, one is left, no mesh
        Assert.Empty(go.GetComponent<MeshFilter>().mesh.vertices);
    }

    [Fact]
    public void VisualHelpers_RotateQueueBatchPlayAndAnchor()
    {
        var rotating = new GameObject("rot").AddComponent<RotateObject>();
        rotating.Axis = new Vector3(0, 10, 0);
        // With an axis of 10 on y, 0.06 s of engine time is expected to give 30 degrees about y.
        EngineHost.Run(0.06f);
        Assert.Equal(30f, rotating.transform.eulerAngles.y, 2);

        var queued = new GameObject("queue");
        queued.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material((Shader)null), new Material((Shader)null) };
        queued.AddComponent<SetRenderQueue>();
        // Both materials start with no shader; the expected queues are read in material order from
        // the renderer.
        Assert.Equal(new[] { 3000, 2000 }, queued.GetComponent<Renderer>().materials.Select(m => m.renderQueue));

        foreach (var root in new[] { new GameObject("static"), new GameObject("runtime") })
        {
            var part = new GameObject("part");
            part.transform.parent = root.transform;
            part.AddComponent<MeshFilter>();
            part.AddComponent<MeshRenderer>();
            // One root uses batching after level load, the other runtime batching; after one step
            // the parts under both are expected to be in a static batch.
            if (root.name == "static") root.AddComponent<ParkingGame.Gameplay.StaticBatchingAfterLevelLoaded>();
            else root.AddComponent<ParkingGame.Gameplay.RuntimeBatching>();
        }
        EngineHost.Step();
        Assert.All(Object.FindObjectsOfType<MeshRenderer>().Where(r => r.name == "part"), r => Assert.True(r.isPartOfStaticBatch));

        var audio = new GameObject("audio").AddComponent<AudioSource>();
        // 44100 samples at 44100 Hz make a one-second clip, so playback should end within 1.1 s.
        audio.clip = AudioClip.Create("wave", 44100, 1, 44100, false);
        audio.gameObject.AddComponent<AudioRandomPlay>();
        EngineHost.Step();
        Assert.True(audio.isPlaying);
        Assert.True(EngineHost.RunUntil(() => !audio.isPlaying, 1.1f));
        Assert.True(EngineHost.RunUntil(() => audio.isPlaying, 10.1f)); // replays after a pause under 10 s

        var anchor = new GameObject("anchor").AddComponent<AnchorToOtherObject>();
        anchor.anchorTag = "Anchor";
        // AnchorTransform is private, so it is read through reflection.
        var property = typeof(AnchorToOtherObject).GetProperty("AnchorTransform", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.Null(property.GetValue(anchor));
        // The tagged target is created only after the first lookup found nothing; the second read
        // finding it shows the lookup is retried while no anchor is known.
        var target = new GameObject("target") { tag = "Anchor" };
        Assert.Same(target.transform, property.GetValue(anchor)); // searched again while none was found
    }
}
