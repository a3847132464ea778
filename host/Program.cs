// The start: the host's part of the engine. It builds in code the prefabs the shipped level uses and
// the gameplay scene, then runs the frame loop with the player's commands read from standard input.
using System;
using System.Globalization;
using System.IO;
using ParkingGame.Cameras;
using ParkingGame.Gameplay;
using ParkingGame.Levels;
using ParkingGame.Scoring;
using ParkingGame.Story;
using ParkingGame.Vehicles;
using ParkingGame.Waypoints;
using Settings;
using UnityEngine;

public static class GameHost
{
    public const string Help = "commands: throttle v | brake v | steer v | place x z [angle] | wait seconds | continue yes|no | quit";

    /// <summary>
    /// Print writes the event lines here, while Main's level line and the player's input still go
    /// through Console directly.
    /// </summary>
    public static TextWriter Output = Console.Out;

    /// <summary>
    /// Ended reads GameManager.Instance, so it only works after BuildScene. Main's loop checks it
    /// before reading each line, so no input is read once the end screen is up.
    /// </summary>
    public static bool Ended
    {
        get { return GameManager.Instance.GameState == GameState.EndGameScreen; }
    }

    /// <summary>
    /// The prefabs of the shipped level: its (empty) scenery, the vehicle for the chosen type and
    /// difficulty, the waypoint with its visual, and the parking finish (end trigger and the
    /// placement to park on).
    /// </summary>
    public static void RegisterPrefabs()
    {
        // The scenery and car paths depend on these settings, so only the chosen scenery, vehicle
        // type and difficulty get prefabs.
        LevelSettings settings = GameSettings.Instance.levelSettings;
        Prefab(SceneryDataManager.sceneryResourcePath + settings.SceneryName);
        // For example, with vehicle type ClassicAmerican and difficulty Normal the path ends in
        // "ClassicAmerican/Normal/Car", and Prefab names the object "Car".
        GameObject car = Prefab(LevelDataManager.elementsResourcePath + LevelDataManager.carFolder + settings.VehicleType + "/" + settings.GameDifficulty + "/Car", typeof(LevelElement));
        GameObject vehicle = Child(car, "Vehicle", typeof(Rigidbody), typeof(Drivetrain), typeof(Vehicle));
        vehicle.layer = LayerMask.NameToLayer("Vehicle");
        // The collider uses the same 2 x 1.5 x 4.5 size as the Body scale below, so the physical
        // box and the visible box match.
        vehicle.AddComponent<BoxCollider>().size = new Vector3(2, 1.5f, 4.5f);
        Child(vehicle, "Body", typeof(MeshRenderer)).transform.localScale = new Vector3(2, 1.5f, 4.5f);

        GameObject waypoint = Prefab(LevelDataManager.elementsResourcePath + "Waypoints/Waypoint", typeof(Waypoint));
        // A trigger box lets the car drive through the waypoint while still raising trigger
        // events.
        Trigger(waypoint, new Vector3(6, 3, 6));
        GameObject visual = Prefab("Prefabs/WaypointVisual", typeof(WaypointVisual));
        visual.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Transparent/Diffuse"));

        GameObject finish = Prefab(LevelDataManager.elementsResourcePath + "Finish/ParkingFinish", typeof(PreciseParkingFinish));
        Trigger(Child(finish, "EndGameTrigger", typeof(EndGameTrigger)), new Vector3(5, 3, 8));
        // Only this tag marks the placement child, which gets no components.
        Child(finish, "TruckPlacement").tag = "TruckPlacement";
    }

    /// <summary>
    /// Prefab names the object after the last path segment, registers it under the full path, and
    /// adds the components in the order given. For example, "Prefabs/WaypointVisual" gives an
    /// object named WaypointVisual.
    /// </summary>
    private static GameObject Prefab(string path, params Type[] components)
    {
        GameObject prefab = new GameObject(Path.GetFileName(path));
        Resources.Register(path, prefab);
        foreach (Type type in components)
        {
            prefab.AddComponent(type);
        }
        return prefab;
    }

    /// <summary>
    /// Children are not registered in Resources; they exist only under their parent's transform.
    /// </summary>
    private static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        foreach (Type type in components)
        {
            child.AddComponent(type);
        }
        return child;
    }

    private static void Trigger(GameObject target, Vector3 size)
    {
        BoxCollider trigger = target.AddComponent<BoxCollider>();
        trigger.size = size;
        trigger.isTrigger = true;
    }

    /// <summary>
    /// The gameplay scene: its managers, the main camera with the car cameras, and the GameManager,
    /// whose Start loads the level named in GameSettings. Prints the game's state changes, messages
    /// and menus, and the result on the end screen.
    /// </summary>
    public static GameManager BuildScene()
    {
        // One object carries all the managers, and their Instance singletons are read further down
        // this method.
        new GameObject("Managers", typeof(PlayerInput), typeof(MenuManager), typeof(MessageDisplayManager), typeof(AudioManager),
            typeof(StoryManager), typeof(WaypointManager), typeof(PointsOfInterestManager), typeof(GameStateRecorder),
            typeof(CrashHandling), typeof(EndGameAnimation), typeof(SteeringOptionsManager), typeof(BinocularsCameraCollider));
        GameObject camera = new GameObject("Main Camera", typeof(Camera), typeof(CarCamera), typeof(CarCameras));
        camera.tag = "MainCamera";
        // This is added after CarCamera because CameraSettingsManager's Awake looks CarCamera up
        // with GetComponentInChildren.
        camera.AddComponent<CameraSettingsManager>();

        GameManager gameManager = new GameObject("GameManager").AddComponent<GameManager>();
        // Only the EndGameScreen state line also carries Result's summary.
        gameManager.GameStateChanged += state => Print("state: " + state + (state == GameState.EndGameScreen ? Result() : ""));
        // Newlines are replaced by spaces so that each message prints as one line.
        MessageDisplayManager.Instance.MessageShown += message => Print("message: " + message.text.Replace("\n", " "));
        MenuManager.Instance.MenuOpened += window => Print("menu: " + window.name + (window.name == "Continue" ? " (continue yes|no)" : ""));
        return gameManager;
    }

    private static string Result()
    {
        GameManager game = GameManager.Instance;
        LevelScoreData best = game.CurrentScoreData;
        // InvariantCulture keeps the decimal point a dot on any locale. This run's score and the
        // saved best data are printed side by side.
        return string.Format(CultureInfo.InvariantCulture,
            "\nresult: {0}, time {1:0.00} s, score {2}, stars {3}\nsaved: best score {4}, best time {5:0.00} s, stars {6}, next level unlocked: {7}",
            game.GameResult, game.Score.ScoredTime, game.Score.finalScore, game.Score.StarCount,
            best.ScoreBest, best.TimeBest, best.StarCount, game.NextUnlocked ? "yes" : "no");
    }

    private static void Print(string line)
    {
        Output.WriteLine(line);
    }

    /// <summary>
    /// Runs one command line; false when the player quits. Anything else not understood prints the help.
    /// </summary>
    public static bool Command(string line)
    {
        // RemoveEmptyEntries drops repeated spaces, so "place  3   4" gives "place", "3" and "4".
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return true;
        }
        // Each word after the command becomes a number, and a word that fails to parse becomes 0;
        // for example, "throttle x" sets the throttle to 0.
        float[] values = Array.ConvertAll(words[1..], w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : 0);
        GameManager game = GameManager.Instance;
        // The key joins the command with its argument count. For example, "place 1 2 90" becomes
        // "place 3", and a wrong count falls through to the help.
        switch (words[0] + " " + values.Length)
        {
            case "throttle 1": PlayerInput.Instance.Throttle = values[0]; break;
            case "brake 1": PlayerInput.Instance.Brakes = values[0]; break;
            case "steer 1": PlayerInput.Instance.Steer = values[0]; break;
            case "place 2":
            case "place 3":
                Transform vehicle = game.Vehicle.transform;
                // The vehicle keeps its height. The angle argument is optional, and without it the
                // current heading stays.
                vehicle.position = new Vector3(values[0], vehicle.position.y, values[1]);
                vehicle.rotation = Quaternion.Euler(0, values.Length > 2 ? values[2] : vehicle.eulerAngles.y, 0);
                // Zeroing the velocity stops the car from carrying its old speed to the new spot.
                game.Vehicle.Rigidbody.velocity = Vector3.zero;
                break;
            case "wait 1":
                // The wait also stops early at the end screen or when the Continue menu opens, so
                // the player can answer it.
                EngineHost.RunUntil(() => Ended || MenuManager.Instance.GetOpenMenu("Continue") != null, values[0]);
                // The time line is left out once the game has ended, because the end-screen line
                // has already printed the result.
                if (!Ended)
                {
                    Print(string.Format(CultureInfo.InvariantCulture, "time: {0:0.00} s played, {1:0.00} s left", game.ElapsedTime, game.TimeLeft));
                }
                break;
            case "continue 1":
                MenuWindow offer = MenuManager.Instance.GetOpenMenu("Continue");
                if (offer != null)
                {
                    // The raw word is compared, not the parsed value, so any word other than "yes"
                    // declines.
                    offer.Answer(words[1] == "yes");
                    // One step lets the game react to the answer before the next command is read.
                    EngineHost.Step();
                }
                break;
            // "quit" followed by arguments prints the help instead of quitting.
            case "quit 0":
                return false;
            default:
                Print(Help);
                break;
        }
        return true;
    }
}

public static class Program
{
    public static void Main()
    {
        Resources.Root = Path.Combine("Assets", "Resources");
        GameHost.RegisterPrefabs();
        GameManager game = GameHost.BuildScene();
        // The loop waits for the loaded level to reach WaitingForPlayer, passing 10 as the limit,
        // before printing the time allowed.
        EngineHost.RunUntil(() => game.GameState == GameState.WaitingForPlayer, 10);
        Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "level {0}: {1:0} s to park; " + GameHost.Help,
            GameSettings.Instance.levelSettings.LevelName, game.TimeLimit));

        string line;
        // The loop stops at the end screen, at the end of input, or when Command returns false on
        // quit.
        while (!GameHost.Ended && (line = Console.ReadLine()) != null && GameHost.Command(line))
        {
        }
    }
}
