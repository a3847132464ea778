using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ParkingGame;
using ParkingGame.Gameplay;
using ParkingGame.Levels;
using ParkingGame.Vehicles;
using ParkingGame.Waypoints;
using Settings;
using UnityEngine;
using ValvitixGhost;
using Xunit;

/// <summary>
/// The level goals in a running level. A test level is level01's settings and vehicle
/// plus the elements a test adds, written to a copy of the resources; the vehicle is placed and
/// moved as the engine would (its transform and Rigidbody velocity).
/// </summary>
public class WaypointsTests : SceneTest
{
    /// <summary>
    /// Queued by Add and only read by Play, so elements must be added before Play is called. The
    /// tuple path is the element's key in the level data, and the same path may appear more than
    /// once.
    /// </summary>
    private readonly List<(string path, LevelElementSerializable element)> elements = new List<(string, LevelElementSerializable)>();
    /// <summary>
    /// Null until Play builds the scene, so Car and every game check need Play first.
    /// </summary>
    private GameManager game;

    private Vehicle Car
    {
        // Read through game on each access, so it gives the vehicle of the scene built by the
        // latest Play.
        get { return game.Vehicle; }
    }

    private static GameObject Prefab(string path, params Type[] components)
    {
        // Named after the last path segment, so "Test/Timer" gives a GameObject called "Timer".
        GameObject prefab = new GameObject(Path.GetFileName(path));
        // Registered under the full path so resource loading by that path returns this object.
        Resources.Register(path, prefab);
        return With(prefab, components);
    }

    private static GameObject With(GameObject target, Type[] components)
    {
        // Components are added in the given order. A duplicate type in the array is passed to
        // AddComponent again.
        foreach (Type type in components)
        {
            target.AddComponent(type);
        }
        // Gives any renderer a material of its own, because later tests read and compare material
        // colours.
        if (target.GetComponent<Renderer>() != null)
        {
            target.GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Transparent/Diffuse"));
        }
        return target;
    }

    private static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        GameObject child = new GameObject(name);
        // Parenting comes before the components are added, so the child is already in the prefab
        // when With runs.
        child.transform.parent = parent.transform;
        return With(child, components);
    }

    private void Add(string path, Vector3 position, Dictionary<object, object> parameters = null)
    {
        // Only the position is set. Rotation and scale keep the TransformValue defaults.
        LevelElementSerializable element = new LevelElementSerializable();
        element.TransformValue = new TransformValue { Position = position };
        // A null parameter set becomes an empty dictionary, so the element never carries null
        // parameters.
        element.ElementParameters = parameters ?? new Dictionary<object, object>();
        elements.Add((path, element));
    }

    /// <summary>
    /// Loads the level (level01 itself when no element was added), with the car at its start or the
    /// given one, and starts play with a touch of throttle.
    /// </summary>
    private void Play(string levelName = "level01", Vector3? carStart = null)
    {
        // Each Play works in a fresh temporary directory. The copy keeps the written level out of
        // the shared resource root.
        string root = Directory.CreateTempSubdirectory("waypoints-res").FullName;
        foreach (string file in Directory.GetFiles(Resources.Root, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(root, Path.GetRelativePath(Resources.Root, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        // Every test level starts from level01's data, whatever levelName is.
        LevelData level = LevelDataManager.Instance.GetLevelData("level01", GameMode.Career);
        if (elements.Count > 0)
        {
            // Drops level01's own waypoint and parking finish, so the goals come only from the
            // added elements. With no queued elements, level01 keeps its own goals.
            level.Elements.Remove("Waypoints/Waypoint");
            level.Elements.Remove("Finish/ParkingFinish");
            foreach (var (path, element) in elements)
            {
                // Appends to any list already stored under the path, or to a new one. Two Adds
                // with the same path give two elements of that kind.
                level.Elements[path] = level.Elements.GetValueOrDefault(path, new List<LevelElementSerializable>()).Append(element).ToList();
            }
        }
        if (carStart != null)
        {
            // Moves the first element under the first key the manager treats as a car path.
            level.Elements.First(pair => LevelDataManager.Instance.IsCarPath(pair.Key)).Value[0].TransformValue.Position = carStart.Value;
        }
        // The level is written into the copy before Resources.Root is switched, so it loads as
        // levelName in Career mode.
        File.WriteAllBytes(Path.Combine(root, "Levels", "Career", levelName + ".bytes"), Serializer.Serialize(level));
        Resources.Root = root;
        GameSettings.Instance.levelSettings.GameMode = GameMode.Career;
        GameSettings.Instance.levelSettings.LevelName = levelName;
        GameHost.RegisterPrefabs();
        game = GameHost.BuildScene();
        // Waits up to 10 seconds for the level to be ready. Full throttle then starts play, and it
        // is zeroed again so that later motion comes only from Place and velocities set by the
        // tests.
        Assert.True(EngineHost.RunUntil(() => game.GameState == GameState.WaitingForPlayer, 10));
        PlayerInput.Instance.Throttle = 1;
        Assert.True(EngineHost.RunUntil(() => game.IsGameStarted, 1));
        PlayerInput.Instance.Throttle = 0;
    }

    private void Place(Vector3 position, float yaw = 0f, Vector3 velocity = default(Vector3))
    {
        // Position, rotation and velocity are all set together, so a default call also stops the
        // car and faces it to yaw 0.
        Car.transform.position = position;
        Car.transform.rotation = Quaternion.Euler(0, yaw, 0);
        Car.Rigidbody.velocity = velocity;
    }

    private bool Ended(GameResult result, float seconds)
    {
        // False on timeout or on an end with a different result. The state check runs first, so
        // the result is read only after the end screen is reached.
        return EngineHost.RunUntil(() => game.GameState == GameState.EndGameScreen, seconds) && game.GameResult == result;
    }

    private static Dictionary<object, object> Parameters(params object[] pairs)
    {
        Dictionary<object, object> parameters = new Dictionary<object, object>();
        // Reads the arguments as key/value pairs. An odd count throws on the missing value, and a
        // repeated key keeps its last value.
        for (int i = 0; i < pairs.Length; i += 2)
        {
            parameters[pairs[i]] = pairs[i + 1];
        }
        return parameters;
    }

    [Fact]
    public void PreciseParkingFinishesOnlyAfterTheWaypointsAndPreciselyEnough()
    {
        Play();
        // Parked on the finish spot before the waypoint is visited: the game must still be
        // playing.
        Place(new Vector3(20, 0, 50), 90);
        EngineHost.Run(1);
        Assert.Equal(GameState.Playing, game.GameState);

        Place(new Vector3(0, 0, 30));
        EngineHost.Run(0.1f);
        Assert.True(WaypointManager.Instance.VisitedAll);

        // A cast failure here means level01's finish is no longer a PreciseParkingFinish.
        PreciseParkingFinish finish = (PreciseParkingFinish)game.FinishMonitor;
        Place(new Vector3(23, 0, 50), 90);
        EngineHost.Run(1);
        Assert.True(finish.IsInFinishZone);
        Assert.Equal(0.4f, finish.ParkingPrecision, 3);
        // Worked example: with LevelIndex 0 the required value is 0.7 - 0.1 × 1 = 0.6, and with
        // LevelIndex 10 it is 0.7. The 0.4 precision three units off the spot falls short, so play
        // goes on.
        Assert.Equal(0.7f - 0.1f * (1f - game.LevelIndex / 10f), finish.RequiredPrecision, 3);
        Assert.Equal(GameState.Playing, game.GameState);

        // Half a unit off the same spot is precise enough, and the level must end as Finished
        // within 5 seconds.
        Place(new Vector3(20.5f, 0, 50), 90);
        Assert.True(Ended(GameResult.Finished, 5));
    }

    [Fact]
    public void PreciseParkingCountsATrailerOnceAfterAReset()
    {
        // The trailer and the "TrailerPlacement" slot exist before Play, so the scene built by
        // Play contains them.
        GameObject trailer = new GameObject("Trailer", typeof(Rigidbody), typeof(Trailer));
        trailer.AddComponent<BoxCollider>().isTrigger = true;
        new GameObject("Slot").tag = "TrailerPlacement";
        Play();
        PreciseParkingFinish finish = (PreciseParkingFinish)game.FinishMonitor;
        // Resets before the visit, and the trailer then sits on the spot with the car. The finish
        // zone must still count the car as in.
        finish.ResetObjectState();
        Place(new Vector3(0, 0, 30));
        EngineHost.Run(0.1f);
        Place(new Vector3(20, 0, 50), 90);
        trailer.transform.position = new Vector3(20, 0, 50);
        EngineHost.Run(1);
        Assert.True(finish.IsInFinishZone);
    }

    private Checkpoint CheckpointLevel(bool includeAngle, bool hud = true)
    {
        GameObject timer = Prefab("Test/Timer");
        Child(timer, "Text", typeof(exSpriteFont));
        // LevelDataManager keeps the first prefab loaded under a path, so each variant has its own.
        string path = "Waypoints/Checkpoint" + includeAngle + hud;
        // Registered under the element resource prefix, while Add below uses only the part after
        // it.
        GameObject prefab = Prefab(LevelDataManager.elementsResourcePath + path, typeof(Checkpoint), typeof(VehicleVisualPlacement));
        BoxCollider trigger = prefab.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        // A one-unit footprint, so the car is inside only when it is placed on the checkpoint
        // itself.
        trigger.size = new Vector3(1, 3, 1);
        VehicleVisualPlacement placement = prefab.GetComponent<VehicleVisualPlacement>();
        placement.vehiclePlacement = Child(prefab, "Placement");
        placement.cabOutline = Child(placement.vehiclePlacement, "Cab");
        Child(placement.vehiclePlacement, "Frame", typeof(FrameVisual), typeof(MeshRenderer));
        prefab.GetComponent<Checkpoint>().timerObj = hud ? timer : null;
        prefab.GetComponent<Checkpoint>().includeAngleInCalculation = includeAngle;
        // Parameter keys are passed as the checkpoint reads them: 3 seconds to hold, 0.7
        // precision, and not a step end.
        Add(path, new Vector3(0, 0, 20), Parameters("checkpointTime", 3f, "requiredPrecision", 0.7f, "isStepEnd", false));
        if (hud)
        {
            new GameObject("Counter", typeof(exSpriteFont), typeof(CheckPointCounter)).GetComponent<CheckPointCounter>().font = CheckPointCounter.instance.GetComponent<exSpriteFont>();
        }
        Play("checkpoint");
        // The queued checkpoint is the only waypoint, so it is the active one right after Play.
        return (Checkpoint)WaypointManager.Instance.ActiveWaypoint;
    }

    [Fact]
    public void CheckpointCountsDownWhileParkedAndVisits()
    {
        Checkpoint checkpoint = CheckpointLevel(false);
        FrameVisual frame = checkpoint.GetComponentInChildren<FrameVisual>();
        EngineHost.Run(1);
        // An unvisited checkpoint shows a green frame at 0.75 alpha.
        Assert.Equal(new Color(0, 1, 0, 0.75f), frame.Color);

        Place(checkpoint.transform.position);
        List<string> counts = new List<string>();
        // Records each change of the counter text until the visit, failing if that takes more than
        // 5 seconds.
        Assert.True(EngineHost.RunUntil(() =>
        {
            string text = CheckPointCounter.instance.GetText();
            if (text != counts.LastOrDefault())
            {
                counts.Add(text);
            }
            return checkpoint.IsVisited;
        }, 5));
        // With checkpointTime 3 the counter starts empty, counts 3, 2, 1 and then shows "GO!" on
        // the visit.
        Assert.Equal(new[] { "", "3", "2", "1", "GO!" }, counts);
        Assert.True(WaypointManager.Instance.VisitedAll);
        // After 2.5 more seconds the frame has faded out, its renderer is off and the counter is
        // cleared.
        EngineHost.Run(2.5f);
        Assert.Equal(0f, frame.Color.a);
        Assert.False(frame.GetComponent<Renderer>().enabled);
        Assert.Equal(string.Empty, CheckPointCounter.instance.GetText());
    }

    [Fact]
    public void CheckpointCountdownRestartsWhenMovingAndAsksToTurnAround()
    {
        Checkpoint checkpoint = CheckpointLevel(true);
        exSpriteFont timer = UnityEngine.Object.FindObjectsOfType<exSpriteFont>().Single(x => x.name == "Text");
        // Facing backwards on a checkpoint that counts the angle gives precision 0.5 and the "TURN
        // AROUND!" prompt.
        Place(checkpoint.transform.position, 180);
        EngineHost.Run(1);
        Assert.Equal("TURN AROUND!", timer.text);
        Assert.Equal(0.5f, checkpoint.ParkingPrecision, 3);

        Place(checkpoint.transform.position);
        // 1.5 seconds of holding still brings the count from 3 to "2".
        EngineHost.Run(1.5f);
        Assert.Equal("2", CheckPointCounter.instance.GetText());
        // A single step at 3 units per second shows "WAIT!" and refills the time left to the full
        // checkpointTime.
        Car.Rigidbody.velocity = new Vector3(0, 0, 3);
        EngineHost.Step();
        Assert.Equal("WAIT!", timer.text);
        Assert.Equal(checkpoint.checkpointTime, checkpoint.checkpointTimeLeft);
        Place(checkpoint.transform.position);
        EngineHost.Run(0.5f);
        // The countdown starts over from "3" and the checkpoint stays unvisited.
        Assert.Equal("3", CheckPointCounter.instance.GetText());
        Assert.False(checkpoint.IsVisited);
    }

    [Fact]
    public void CheckpointWithoutTimerOrCounterVisitsAndIsLeftCleanly()
    {
        Checkpoint checkpoint = CheckpointLevel(false, false);
        // Console.Error is captured while the car visits and leaves a checkpoint with no timer or
        // counter. It is restored before the asserts.
        StringWriter errors = new StringWriter();
        TextWriter console = Console.Error;
        Console.SetError(errors);
        Place(checkpoint.transform.position);
        bool visited = EngineHost.RunUntil(() => checkpoint.IsVisited, 5);
        Place(Vector3.zero);
        EngineHost.Run(0.1f);
        Console.SetError(console);
        Assert.True(visited);
        // Any exception written to the error stream fails the test.
        Assert.DoesNotContain("Exception", errors.ToString());
    }

    [Fact]
    public void EmergencyCheckpointPutsOutTheFireAndEndsTheLevel()
    {
        GameObject prefab = Prefab("Prefabs/PerLevel/Waypoints/Emergency", typeof(EmergencyCheckpoint), typeof(BoxCollider), typeof(OnObjectAnimationPlayer));
        prefab.GetComponent<BoxCollider>().isTrigger = true;
        prefab.GetComponent<EmergencyCheckpoint>().emergencyObject = Child(prefab, "Fire").transform;
        // Keys are given exactly as the element reads them, including their spelling. IsStepEnd
        // true makes this checkpoint end the level.
        Add("Waypoints/Emergency", new Vector3(0, 0, 20), Parameters("MaxReqiuredVelocity", 5f, "ActionSpeed", 5f, "IsStepEnd", true,
            "TriggerSize", new[] { 6f, 3f, 6f }, "TriggerOffset", new[] { 0f, 0f, 0f }, "EmObjectPosition", new[] { 10f, 0f, 20f },
            "EmObjectRotation", new[] { 0f, 0f, 0f }, "EmObjectLocalScale", new[] { 2f, 2f, 2f }));
        FireBar fireBar = new GameObject("FireBar").AddComponent<FireBar>();
        fireBar.bar = Child(fireBar.gameObject, "Bar").transform;
        fireBar.graphicsAnimation = Child(fireBar.gameObject, "Border", typeof(GameObjectAnimation)).GetComponent<GameObjectAnimation>();
        fireBar.graphicsAnimation.endScale = new Vector3(2, 2, 2);
        fireBar.graphicsAnimation.duration = 0.5f;
        WaterCannon cannon = new GameObject("Cannon").AddComponent<WaterCannon>();
        cannon.particle = Child(cannon.gameObject, "Water", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        cannon.rotationSpeed = 100;
        // The cannon sits at the checkpoint and the fire at (10,0,20), so aiming at the fire means
        // turning to +x, which is yaw 90.
        cannon.transform.position = new Vector3(0, 0, 20);
        Play("emergency");
        EmergencyCheckpoint checkpoint = (EmergencyCheckpoint)WaypointManager.Instance.ActiveWaypoint;

        Place(new Vector3(0, 0, 20));
        EngineHost.Run(0.1f);
        // Resets while the car is inside, then moves it out, in and out again. The checkpoint must
        // end up not counting the vehicle as inside.
        checkpoint.ResetObjectState();
        foreach (float x in new[] { 30f, 0f, 30f })
        {
            Place(new Vector3(x, 0, 20));
            EngineHost.Run(0.1f);
        }
        Assert.False(checkpoint.isVehicleInside);
        // Reactivated explicitly after the reset.
        checkpoint.SetActive(1);

        Place(new Vector3(0, 0, 20));
        EngineHost.Run(1);
        // One second inside at low speed gives half progress. The bar is half full and the fire
        // scale has dropped from 2 to 1.
        Assert.Equal(0.5f, checkpoint.percentFinished, 1);
        Assert.Equal(0.5f, fireBar.bar.localScale.x, 1);
        Assert.Equal(1f, checkpoint.emergencyObject.localScale.x, 1);
        Assert.True(cannon.particle.isPlaying);
        Assert.Equal(90f, cannon.transform.eulerAngles.y, 0);
        Assert.Equal(new Vector3(2, 2, 2), fireBar.graphicsAnimation.transform.localScale);

        // 6 units per second is above MaxReqiuredVelocity 5. The cannon stops, the bar border
        // animates and progress falls back.
        Car.Rigidbody.velocity = new Vector3(0, 0, 6);
        EngineHost.Run(0.2f);
        Assert.False(cannon.particle.isPlaying);
        Assert.True(fireBar.graphicsAnimation.IsPlaying);
        Assert.True(checkpoint.percentFinished < 0.5f);

        Place(new Vector3(0, 0, 20));
        Assert.True(Ended(GameResult.Finished, 5));
        Assert.True(checkpoint.IsVisited);
        // Finishing ends the level and shrinks the fire to zero scale.
        Assert.Equal(0f, checkpoint.emergencyObject.localScale.x, 3);
    }

    [Fact]
    public void TriggerZoneAlertsAfterTheWaypointsAndEndsThroughTheAnimation()
    {
        GameObject prefab = Prefab("Prefabs/PerLevel/Finish/TriggerZone", typeof(TriggerZoneFinish));
        // Radius 3 around the zone at (0,0,40).
        prefab.GetComponent<SphereCollider>().radius = 3;
        prefab.AddComponent<OnObjectAnimationPlayer>();
        GameObjectAnimation animation = Child(prefab, "Doors", typeof(GameObjectAnimation)).GetComponent<GameObjectAnimation>();
        animation.endPosition = new Vector3(0, 5, 0);
        animation.duration = 0.5f;
        Add("Waypoints/Waypoint", new Vector3(0, 0, 15));
        Add("Finish/TriggerZone", new Vector3(0, 0, 40));
        Play("triggerzone");
        List<string> messages = new List<string>();
        MessageDisplayManager.Instance.MessageShown += message => messages.Add(message.text);

        // Parking in the zone before the waypoint, then visiting the waypoint, shows no message.
        Place(new Vector3(0, 0, 40));
        EngineHost.Run(1);
        Place(new Vector3(0, 0, 15));
        EngineHost.Run(0.1f);
        Assert.Empty(messages);

        // Entering at 3 units per second after the waypoint raises the alert once, but the game
        // keeps playing.
        Place(new Vector3(0, 0, 40), 0, new Vector3(0, 0, 3));
        EngineHost.Run(0.2f);
        Assert.Equal(new[] { "STOP!\nEMERGENCY ALERT!" }, messages);
        Assert.Equal(GameState.Playing, game.GameState);
        Car.Rigidbody.velocity = Vector3.zero;
        // Stopping does not end the level at once. It ends as Finished within 5 seconds, by which
        // time the doors animation has reached y 5.
        EngineHost.Run(0.3f);
        Assert.Equal(GameState.Playing, game.GameState);
        Assert.True(Ended(GameResult.Finished, 5));
        Assert.Equal(5f, game.FinishMonitor.transform.Find("Doors").localPosition.y, 3);
    }

    [Fact]
    public void BoatZoneShowsAfterTheWaypointsAndFinishesSlowEnough()
    {
        GameObject visuals = Prefab("Test/Visuals", typeof(ParticleWaypointVisual));
        GameObject frame = Prefab("Test/Frame", typeof(FrameVisual), typeof(MeshRenderer));
        GameObject prefab = Prefab("Prefabs/PerLevel/Finish/BoatZone", typeof(BoatZoneFinish), typeof(EndGameTrigger));
        prefab.GetComponent<BoatZoneFinish>().visuals = visuals;
        prefab.GetComponent<BoatZoneFinish>().frame = frame.GetComponent<FrameVisual>();
        Add("Waypoints/Waypoint", new Vector3(0, 0, 15));
        // triggerSize is passed as a float array, and hasNextStep false lets the zone end the
        // level.
        Add("Finish/BoatZone", new Vector3(0, 0, 40), Parameters("hasNextStep", false, "triggerSize", new[] { 8f, 3f, 8f }));
        Play("boatzone");
        BoatZoneFinish zone = (BoatZoneFinish)game.FinishMonitor;
        ParticleWaypointVisual zoneVisuals = zone.GetComponentInChildren<ParticleWaypointVisual>(true);
        FrameVisual outline = zone.GetComponentsInChildren<FrameVisual>().Single();

        Place(new Vector3(0, 0, 40));
        EngineHost.Run(1);
        // The car is already inside, but the zone visuals stay hidden and play goes on until the
        // waypoint is visited.
        Assert.True(zone.IsInFinishZone);
        Assert.False(zoneVisuals.gameObject.activeSelf);
        // Worked example: a trigger of 8×3×8 gives visuals of 8×1×8, so the height becomes 1.
        Assert.Equal(new Vector3(8, 1, 8), zoneVisuals.Size);
        Assert.Equal(GameState.Playing, game.GameState);

        Place(new Vector3(0, 0, 15));
        EngineHost.Run(0.1f);
        Assert.True(zoneVisuals.gameObject.activeSelf);
        Assert.Equal(Color.green, outline.Color);
        // Resetting must not add another visual or frame under the zone.
        zone.ResetObjectState();
        Assert.Single(zone.GetComponentsInChildren<ParticleWaypointVisual>(true));
        Assert.Single(zone.GetComponentsInChildren<FrameVisual>());
        // Entering at 4 units per second finishes the level and leaves the car unable to drive.
        Place(new Vector3(0, 0, 40), 0, new Vector3(0, 0, 4));
        Assert.True(Ended(GameResult.Finished, 5));
        Assert.False(Car.CanDrive);
    }

    [Fact]
    public void BoatZoneWithoutVisualsFinishes()
    {
        GameObject prefab = Prefab("Prefabs/PerLevel/Finish/BareZone", typeof(BoatZoneFinish), typeof(EndGameTrigger));
        prefab.GetComponent<BoatZoneFinish>().frame = Prefab("Test/Frame", typeof(FrameVisual), typeof(MeshRenderer)).GetComponent<FrameVisual>();
        Add("Finish/BareZone", new Vector3(0, 0, 40), Parameters("hasNextStep", false, "triggerSize", new[] { 8f, 3f, 8f }));
        Play("barezone");
        // With no waypoint queued, level01's waypoint is removed, so the outline is green from the
        // start.
        Assert.Equal(Color.green, game.FinishMonitor.GetComponentInChildren<FrameVisual>().Color);
        Place(new Vector3(0, 0, 40));
        Assert.True(Ended(GameResult.Finished, 5));
    }

    private GhostManager FollowLevel(FollowVehicleFinish.GameFinishType finishType)
    {
        Prefab("Prefabs/PerLevel/Follow/Finish", typeof(FollowVehicleFinish));
        Prefab("Prefabs/PerLevel/Follow/Ghost", typeof(GhostLevelElement)).GetComponent<GhostLevelElement>().ghostCarPrefab = Prefab("Test/Suspect");
        Add("Follow/Ghost", Vector3.zero);
        // Distances are in four bands: too close below 5, warnings at 10 and 20, and too far past
        // 30. warningZoneTimer is 1 second and trafficGroupID is 0.
        Add("Follow/Finish", Vector3.zero, Parameters("trafficGroupID", 0, "minDistance", 5f, "minDistanceWarning", 10f, "maxDistance", 30f,
            "maxDistanceWarning", 20f, "lostVisibilityTimer", 10f, "warningZoneTimer", 1f, "gameFinishType", finishType));
        // The ghost manager and follow indicator are created before Play, so the scene built by
        // Play contains them.
        GhostManager ghosts = new GameObject("Ghosts").AddComponent<GhostManager>();
        FollowIndicator indicator = new GameObject("FollowIndicator").AddComponent<FollowIndicator>();
        indicator.carIndicator = Child(indicator.gameObject, "Marker", typeof(TranslatePosition)).GetComponent<TranslatePosition>();
        // The marker starts inactive.
        indicator.carIndicator.gameObject.SetActive(false);
        indicator.distanceTimer = indicator.gameObject.AddComponent<exSpriteFont>();
        Play("follow01");
        return ghosts;
    }

    [Fact]
    public void FollowingAtTheRightDistanceToTheEndOfTheReplayFinishes()
    {
        GhostManager ghosts = FollowLevel(FollowVehicleFinish.GameFinishType.WaitWhenOutOfBounds);
        Car.Rigidbody.velocity = new Vector3(0, 0, 10);
        EngineHost.Run(3);
        // After 3 seconds at 10 units per second the ghost is at z 45 and the replay is 0.6 done.
        // The distance stays in the right band, and the marker and radar both target the ghost.
        Assert.Equal(45f, ghosts.ghostCar.transform.position.z, 0);
        Assert.True(FollowIndicator.Instance.IsEnabled);
        Assert.Equal(0.6f, FollowIndicator.Instance.Progress, 1);
        Assert.Equal(FollowIndicator.DistanceBracket.JustRight, FollowIndicator.Instance.distance);
        Assert.Same(ghosts.ghostCar.transform, FollowIndicator.Instance.carIndicator.worldTarget);
        Assert.Equal(Radar3DObjectType.TARGET, ghosts.ghostCar.GetComponent<MRObjectDetectedOnRadar>().objectType);
        Assert.True(Ended(GameResult.Finished, 8));
    }

    [Fact]
    public void FollowDistanceBracketsWarnAndFail()
    {
        FollowLevel(FollowVehicleFinish.GameFinishType.WaitWhenOutOfBounds);
        List<string> messages = new List<string>();
        MessageDisplayManager.Instance.MessageShown += message => messages.Add(message.text);
        EngineHost.Run(0.7f);
        // At the start the ghost is too far away, and the countdown shows "1" from the 1 second
        // warningZoneTimer.
        Assert.Equal(FollowIndicator.DistanceBracket.TooFar, FollowIndicator.Instance.distance);
        Assert.Equal("1", FollowIndicator.Instance.distanceTimer.text);
        // 0.3 seconds at 20 units per second closes the gap. Matching speed at 10 then keeps it in
        // the right band and clears the timer.
        Car.Rigidbody.velocity = new Vector3(0, 0, 20);
        EngineHost.Run(0.3f);
        Car.Rigidbody.velocity = new Vector3(0, 0, 10);
        EngineHost.Run(1.5f);
        Assert.Equal(FollowIndicator.DistanceBracket.JustRight, FollowIndicator.Instance.distance);
        Assert.Equal(string.Empty, FollowIndicator.Instance.distanceTimer.text);
        Assert.Equal(GameState.Playing, game.GameState);

        // Staying at 20 makes the car too close. The level then fails, after the too-far and
        // too-close warnings.
        Car.Rigidbody.velocity = new Vector3(0, 0, 20);
        Assert.True(Ended(GameResult.Failed, 6));
        Assert.Equal(new[] { "You're getting too far", "You're getting too close", "You got too close!" }, messages.Take(3));
    }

    [Fact]
    public void FollowEndingOutOfBoundsFailsAtOnce()
    {
        FollowLevel(FollowVehicleFinish.GameFinishType.EndWhenOutOfBounds);
        // With EndWhenOutOfBounds the opening too-far distance fails the level within 0.6 seconds.
        EngineHost.Run(0.6f);
        Assert.Equal(GameState.EndGameAnimation, game.GameState);
        Assert.Equal(GameResult.Failed, game.GameResult);
    }

    [Fact]
    public void GhostElementRecordsThePlayersDriveWhenSetTo()
    {
        Prefab("Prefabs/PerLevel/Follow/Recorder", typeof(GhostLevelElement)).GetComponent<GhostLevelElement>().recordGhostData = true;
        Add("Follow/Recorder", Vector3.zero);
        new GameObject("Ghosts").AddComponent<GhostManager>();
        Play("recording");
        Car.Rigidbody.velocity = new Vector3(0, 0, 5);
        EngineHost.Run(1);
        // Ending the level writes the drive to recording.txt, named after the level.
        game.PlayEndGameAnimation(GameResult.Failed);
        string[] path = File.ReadAllLines(Path.Combine(Application.persistentDataPath, "recording.txt"));
        // One second of driving gives 45 to 55 lines, and the fourth space-separated field of the
        // last line is 5. Parsing uses the invariant culture so the decimal point reads the same
        // under any locale.
        Assert.InRange(path.Length, 45, 55);
        Assert.Equal(5f, float.Parse(path.Last().Split(' ')[3], System.Globalization.CultureInfo.InvariantCulture), 0);
        // Recording does not spawn a ghost car.
        Assert.Null(GhostManager.Instance.ghostCar);
    }

    private WaypointArrow Arrows()
    {
        WaypointArrow arrows = new GameObject("Arrows").AddComponent<WaypointArrow>();
        arrows.gameplayArrowPrefab = Prefab("Test/Arrow");
        Child(arrows.gameplayArrowPrefab, "Model", typeof(MeshRenderer));
        arrows.waypointArrowColor = Color.yellow;
        arrows.finishArrowColor = Color.green;
        arrows.poiArrowColor = Color.blue;
        // The arrow fades within 10 units of its target.
        arrows.fadeDistance = 10;
        return arrows;
    }

    [Fact]
    public void WaypointArrowTurnsToTheWaypointThenToTheFinishAndFades()
    {
        WaypointArrow arrows = Arrows();
        // Starting the car 12 units behind the origin makes the waypoint lie straight ahead.
        Play(carStart: new Vector3(0, 0, -12));
        Transform arrow = arrows.transform.GetChild(0);
        Renderer model = arrow.GetComponentInChildren<Renderer>();
        EngineHost.Run(2);
        // Only one arrow exists, it rides on the car, and it points along +z at the waypoint. Its
        // blue channel near zero matches the yellow waypoint colour.
        Assert.Equal(0f, Vector3.Distance(Car.transform.position, model.transform.position), 2);
        Assert.Equal(1, arrows.transform.childCount);
        Assert.Equal(0f, Quaternion.Angle(Quaternion.identity, arrow.rotation), 0);
        Assert.True(model.material.color.b < 0.05f);

        Place(new Vector3(0, 0, 30));
        EngineHost.Run(2);
        // Worked example: from (0,0,30) to the finish spot (20,0,50) the offset is 20 in x and 20
        // in z, so the arrow yaw is 45. It turns fully opaque green.
        Assert.Equal(45f, arrow.eulerAngles.y, 0);
        Assert.Equal(Color.green.g, model.material.color.g, 2);
        Assert.Equal(1f, model.material.color.a, 2);

        Place(new Vector3(15, 0, 50), 90);
        EngineHost.Run(1);
        // Five units from the spot, inside the fade distance, the arrow is almost transparent. Its
        // renderer is off once the end animation starts.
        Assert.True(model.material.color.a < 0.2f);
        Place(new Vector3(20, 0, 50), 90);
        Assert.True(EngineHost.RunUntil(() => game.GameState == GameState.EndGameAnimation, 3));
        Assert.False(model.enabled);
    }

    [Fact]
    public void PointOfInterestGetsItsOwnArrowAndKeepsTheWaypointArrowFromTheFinish()
    {
        WaypointArrow arrows = Arrows();
        GameObject poi = new GameObject("Lookout", typeof(PointOfInterest));
        poi.transform.position = new Vector3(-30, 0, 0);
        poi.AddComponent<BoxCollider>().isTrigger = true;
        Play();
        EngineHost.Run(2);
        Renderer[] models = arrows.GetComponentsInChildren<Renderer>();
        Assert.Equal(2, models.Length);
        // The second arrow points along -x toward the point of interest at (-30,0,0).
        Assert.Equal(270f, models[1].transform.parent.eulerAngles.y, 0);

        Place(new Vector3(-30, 0, 0));
        EngineHost.Run(0.1f);
        Assert.True(poi.GetComponent<PointOfInterest>().IsVisited);
        // Visiting the point of interest makes its arrow clear.
        Assert.Equal(Color.clear, models[1].material.color);
        Place(new Vector3(0, 0, 30));
        EngineHost.Run(0.1f);
        // Visiting the waypoint makes the first arrow clear as well, rather than turning it toward
        // the finish.
        Assert.Equal(Color.clear, models[0].material.color);
    }
}
