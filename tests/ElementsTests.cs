/*
 * Tests level elements and effects inside a scene that GameHost builds from career level01, moving
 * time with EngineHost and feeding input through Input and PlayerInput. StartLevel builds the
 * scene and waits for WaitingForPlayer. Drive then applies throttle, which moves the game to
 * Playing. Some elements are created directly before StartLevel, so they already exist when the
 * level starts. Others are written into a copied level file by LevelWith, so the level loader
 * instantiates them from a registered prefab. Dispose releases the mouse button, because the
 * binoculars drag test holds it down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameStateRecording;
using Hints;
using ParkingGame;
using ParkingGame.Cameras;
using ParkingGame.GameConfiguration;
using ParkingGame.Gameplay;
using ParkingGame.Levels;
using ParkingGame.Vehicles;
using Performance;
using Settings;
using UnityEngine;
using Xunit;
using CameraType = ParkingGame.Cameras.CameraType;
using Object = UnityEngine.Object;

/// <summary>
/// Level elements and effects, in the host's scene with the shipped level where they
/// listen to the GameManager.
/// </summary>
public class ElementsTests : SceneTest
{
    /// <summary>
    /// Set by StartLevel; tests that never call StartLevel leave it null.
    /// </summary>
    private GameManager game;

    public override void Dispose()
    {
        // Releases button 0 before the base teardown, so a drag test that fails midway does not
        // leave the button held for the next test.
        Input.SetMouseButton(0, false);
        base.Dispose();
    }

    private void StartLevel()
    {
        // The mode and level name go into the shared GameSettings before BuildScene, so the scene
        // that gets built is career level01.
        GameSettings.Instance.levelSettings.GameMode = GameMode.Career;
        GameSettings.Instance.levelSettings.LevelName = "level01";
        // Host output is discarded here. HostTests captures it instead.
        GameHost.Output = TextWriter.Null;
        GameHost.RegisterPrefabs();
        game = GameHost.BuildScene();
        // Runs the engine until the level waits for the player, with a limit of 10; the assert
        // fails the test if the limit is reached first.
        Assert.True(EngineHost.RunUntil(() => game.GameState == GameState.WaitingForPlayer, 10));
    }

    private void Drive()
    {
        // Full throttle is the input that takes the game from WaitingForPlayer to Playing, which
        // the assert expects within a limit of 1.
        PlayerInput.Instance.Throttle = 1;
        Assert.True(EngineHost.RunUntil(() => game.GameState == GameState.Playing, 1));
    }

    private static T Make<T>(string name = null) where T : Component
    {
        // With no name given, the object takes the component's type name, for example "Fire".
        return new GameObject(name ?? typeof(T).Name).AddComponent<T>();
    }

    private static T Child<T>(Component parent) where T : Component
    {
        T child = Make<T>();
        child.transform.parent = parent.transform;
        return child;
    }

    private static Transform Node(Component parent, string name = "Node")
    {
        Transform node = new GameObject(name).transform;
        // A null parent leaves the node at the scene root. The tsunami test uses this for
        // TimeValue.
        node.parent = parent == null ? null : parent.transform;
        return node;
    }

    private static void Load(LevelElement element, Dictionary<object, object> parameters)
    {
        // Supplies parameters the way a loaded level does. The transform value keeps the element's
        // current position, so loading them does not move it.
        element.ElementSerializable = new LevelElementSerializable
        {
            TransformValue = new TransformValue { Position = element.transform.position },
            ElementParameters = parameters
        };
    }

    /// <summary>
    /// Resources whose level01 also places the element at path, whose prefab is returned to be built.
    /// </summary>
    private static GameObject LevelWith(string path, Dictionary<object, object> parameters)
    {
        // The whole Resources tree is copied into a fresh temp folder, so the shipped level file
        // can be rewritten without touching the repository copy.
        string root = Directory.CreateTempSubdirectory("elements-resources").FullName;
        foreach (string file in Directory.GetFiles(Resources.Root, "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(root, Path.GetRelativePath(Resources.Root, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        // The level is deserialized, edited and serialized back in place. Setting Elements[path]
        // replaces any list already stored under that path with one element at a default
        // transform.
        string levelFile = Path.Combine(root, "Levels", "Career", "level01.bytes");
        LevelData level = Serializer.Deserialize<LevelData>(File.ReadAllBytes(levelFile));
        level.Elements[path] = new List<LevelElementSerializable>
        {
            new LevelElementSerializable { TransformValue = new TransformValue(), ElementParameters = parameters }
        };
        File.WriteAllBytes(levelFile, Serializer.Serialize(level));
        // From here on, resource loads read the edited copy. The scene built later therefore
        // contains the added element.
        Resources.Root = root;
        // The empty prefab is registered under the elements resource path plus path and returned.
        // The caller adds the element's component before the level is built.
        GameObject prefab = new GameObject(Path.GetFileName(path));
        Resources.Register(LevelDataManager.elementsResourcePath + path, prefab);
        return prefab;
    }

    private static float NormalizedTime(Animator animator)
    {
        // Reads the normalized time of layer 0's current state. For example, 0.5 is halfway
        // through a state whose length is 1.
        return animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
    }

    [Fact]
    public void BinocularsBecomeTheCabinCameraAndTurnByDragWithinLimits()
    {
        // The steering preference is set to Binoculars before the level loads. The switcher below
        // reacts only to that steering.
        PlayerPrefs.SetInt(SteeringOptionsManager.SteeringSetupPref, (int)SteeringSetupName.Binoculars);
        // The element limits the view to 15 degrees vertically and 90 horizontally, with a
        // dampening of 1.
        GameObject prefab = LevelWith("Binoculars/Binoculars", new Dictionary<object, object> { { "maxXAngle", 15f }, { "maxYAngle", 90f }, { "rotationDampening", 1f } });
        prefab.AddComponent<Binoculars>();
        // The child camera starts disabled. The asserts show that the binoculars enable it and
        // make it the cabin camera.
        Child<Camera>(prefab.transform).enabled = false;
        HideWhenBinocularsActive hide = Make<HideWhenBinocularsActive>();
        hide.includeColliders = true;
        BoxCollider hidden = Child<BoxCollider>(hide);
        // The switcher carries the collider, end trigger and movement helper it acts on. With
        // switchTo false it is expected to disable the collider and set a 0.5 wait on the trigger.
        EndGameTriggerSwitcher switcher = new GameObject("Switcher", typeof(BoxCollider), typeof(EndGameTrigger), typeof(ColliderMovementHelper)).AddComponent<EndGameTriggerSwitcher>();
        switcher.steeringToTrigger = SteeringSetupName.Binoculars;
        switcher.switchTo = false;
        StartLevel();
        Binoculars binoculars = Object.FindObjectOfType<Binoculars>();
        Camera camera = binoculars.GetComponentInChildren<Camera>();

        Assert.Same(camera, CameraSettingsManager.Instance.CabCamera);
        Assert.Equal(CameraType.Cabin, CameraSettingsManager.Instance.CurrentType);
        Assert.True(camera.enabled);
        Assert.False(hidden.gameObject.activeSelf);
        Assert.False(hidden.enabled);
        Assert.False(switcher.GetComponent<BoxCollider>().enabled);
        Assert.Equal(0.5f, switcher.GetComponent<EndGameTrigger>().waitTimeBeforeGameEnd);

        // 240 pixels of the 720 high screen are 20 degrees of the 60 degree view.
        Input.mousePosition = new Vector3(600, 300);
        // Pressing and stepping once at x 600 fixes the drag's starting point. The later move to
        // 840 is measured from there.
        Input.SetMouseButton(0, true);
        EngineHost.Step();
        Input.mousePosition = new Vector3(840, 300);
        EngineHost.Run(3);
        Assert.Equal(20f, camera.transform.localEulerAngles.y, 0.5f);
        // A drag far outside the screen pushes both axes to their limits: 90 horizontally and -15
        // vertically.
        Input.mousePosition = new Vector3(5000, 5000);
        EngineHost.Run(3);
        Assert.Equal(90f, camera.transform.localEulerAngles.y, 0.5f);
        // Euler angles wrap into 0 to 360, so the -15 degree limit reads as 345.
        Assert.Equal(360f - binoculars.maxXAngle, camera.transform.localEulerAngles.x, 0.5f);
        Input.SetMouseButton(0, false);
        EngineHost.Step();
        // After release, rotX and rotY keep the clamped values -15 and 90. They are rounded
        // because the damped approach leaves a small remainder.
        Assert.Equal((-binoculars.maxXAngle, 90f), (MathF.Round(binoculars.rotX), MathF.Round(binoculars.rotY)));
    }

    [Fact]
    public void EmergencyLightsFlashScaledByCameraDistanceWithTheSiren()
    {
        StartLevel();
        CarCameras cameras = Camera.main.GetComponent<CarCameras>();
        // At distance 10 with a minimum of 5, the flare set to 0.8 is expected to read 0.4, which
        // equals 0.8 × 5 / 10.
        cameras.distance = 10;
        cameras.distanceMin = 5;
        EmergencyLights lights = Make<EmergencyLights>();
        lights.lightsMode = EmergencyLights.EmergencyLightMode.Sinusoid;
        // A one-second clip serves as the siren. The asserts find an AudioSource on the lights
        // that plays while they are on.
        lights.sirenSound = AudioClip.Create("siren", 44100, 1, 44100, false);
        LensFlare dark = Child<LensFlare>(lights), lit = Child<LensFlare>(lights);
        LensFlare flare = Make<LensFlare>();
        flare.brightness = 0.8f;
        flare.gameObject.AddComponent<FlareBrightnessDistance>();
        // This static switch is shared by every EmergencyLights, so the test turns it off again at
        // the end.
        EmergencyLights.emergencyQualityLightsSwitch = true;
        EngineHost.Step();
        Assert.Equal(0.4f, flare.brightness, 4);

        lights.SwitchEmergencyLights(true);
        // On switch-on the two children start in opposite phases: the first is dark and the second
        // is at the full 0.5.
        Assert.Equal((0f, 0.5f), (dark.brightness, lit.brightness));
        Assert.True(lights.GetComponent<AudioSource>().isPlaying);
        // After 0.1 both flares are between the extremes, with the second still brighter. After a
        // further 0.3 the order has reversed, which shows the two alternating.
        EngineHost.Run(0.1f);
        Assert.InRange(dark.brightness, 0.01f, 0.49f);
        Assert.InRange(lit.brightness, 0.01f, 0.49f);
        Assert.True(dark.brightness < lit.brightness);
        EngineHost.Run(0.3f);
        Assert.True(dark.brightness > lit.brightness);
        lights.ChangeLightsMode(EmergencyLights.EmergencyLightMode.SquaredIncrease); // full at the ends, dark mid-row
        Assert.Equal((0.5f, 0f), (dark.brightness, lit.brightness));

        // Switching off zeroes both flares after one step and stops the siren.
        lights.SwitchEmergencyLights(false);
        EngineHost.Step();
        Assert.Equal((0f, 0f), (dark.brightness, lit.brightness));
        Assert.False(lights.GetComponent<AudioSource>().isPlaying);
        EmergencyLights.emergencyQualityLightsSwitch = false;
    }

    [Fact]
    public void TsunamiTimerReversesTheTimeRulesAndGrowsTheBar()
    {
        // The timer is placed through the level file with IsTsunami set, so the loader builds it
        // before the level starts.
        LevelWith("Obstacles/DownTimer", new Dictionary<object, object> { { "IsTsunami", true } }).AddComponent<DownTimer>();
        TsunamiBar bar = Make<TsunamiBar>();
        // The bar node is a child of the bar. The time value sits at the root, and its layer is
        // checked separately below.
        bar.bar = Node(bar);
        bar.timeValue = Node(null, "TimeValue");
        bar.audioSource = bar.gameObject.AddComponent<AudioSource>();
        bar.screamSounds = new[] { AudioClip.Create("scream", 44100, 1, 44100, false) };
        bar.amoutOfScreamsPerLevel = 4;
        StartLevel();

        GameConfig config = GameConfigDataManager.Instance.Config;
        // The tsunami timer turns the shared config to reversed-time scoring with a decreasing
        // clock that ends the game on timeout.
        Assert.Equal((ScoringMode.ReversedTime, TimeFlow.Decrease, TimeoutBehaviour.EndGame),
            (config.ScoringMode, config.TimeSettings.TimeFlow, config.TimeSettings.TimeoutBehaviour));
        Assert.Equal(LayerMask.NameToLayer("GUI"), bar.bar.gameObject.layer);
        Assert.Equal(LayerMask.NameToLayer("GUIInvisible"), bar.timeValue.gameObject.layer);

        Drive();
        // Half the time limit gives the bar an x scale of about 0.5. At that point no scream has
        // played yet.
        game.ElapsedTime = game.TimeLimit * 0.5f;
        EngineHost.Step();
        Assert.Equal(0.5f, bar.bar.localScale.x, 0.03f);
        Assert.False(bar.audioSource.isPlaying);
        // At 0.8 of the limit the bar's audio source is playing.
        game.ElapsedTime = game.TimeLimit * 0.8f;
        EngineHost.Step();
        Assert.True(bar.audioSource.isPlaying);

        // A restart keeps the tsunami rules; clearing the level's elements restores the normal ones.
        game.RestartLevel();
        Assert.True(EngineHost.RunUntil(() => game.GameState == GameState.WaitingForPlayer, 10));
        Assert.Equal(ScoringMode.ReversedTime, config.ScoringMode);
        // Clearing the elements, followed by one step, restores Points scoring in the same config
        // object that was read earlier.
        LevelElementManager.Instance.ClearElements();
        EngineHost.Step();
        Assert.Equal(ScoringMode.Points, config.ScoringMode);
    }

    private ShipSinking Ship()
    {
        ShipSinking ship = Make<ShipSinking>();
        // The child animator has a one-second Sinking state whose speed comes from the
        // "AnimationSpeed" parameter. The step lets the ship set that up before it is used.
        Child<Animator>(ship).AddState("Sinking", 1f, "AnimationSpeed");
        EngineHost.Step();
        return ship;
    }

    [Fact]
    public void TheShipSinksOverTheTargetTimeAndFailsTheLevel()
    {
        StartLevel();
        Animator animator = Ship().GetComponentInChildren<Animator>();
        EngineHost.Run(1);
        // While the game waits for the player, a full second passes without the animation
        // advancing.
        Assert.Equal(0f, NormalizedTime(animator));

        Drive();
        float target = game.CurrentLevelSettings.TargetTime;
        // Half the level's target time in 0.1 steps brings the animation to about 0.5. The whole
        // sinking therefore spans TargetTime.
        EngineHost.Run(target / 2, 0.1f);
        Assert.Equal(0.5f, NormalizedTime(animator), 0.03f);
        // The end screen must arrive within the remaining half plus a margin of 3. The extra 3
        // afterwards shows that the failed result stays.
        Assert.True(EngineHost.RunUntil(() => game.GameState == GameState.EndGameScreen, target / 2 + 3, 0.1f));
        EngineHost.Run(3);
        Assert.Equal((GameState.EndGameScreen, GameResult.Failed), (game.GameState, game.GameResult));
    }

    [Fact]
    public void ShipSinkingCarriesItsProgressIntoAStepOnly()
    {
        StartLevel();
        ShipSinking ship = Ship();
        Drive();
        // A quarter of the target time passes before the first ship is destroyed, so its progress
        // is 0.25.
        EngineHost.Run(game.CurrentLevelSettings.TargetTime / 4, 0.1f);
        Object.Destroy(ship.gameObject);
        EngineHost.Step();

        // With IsStep set, a new ship starts at the carried 0.25 rather than at 0.
        game.CurrentLevelSettings.IsStep = true;
        Animator step = Ship().GetComponentInChildren<Animator>();
        Assert.Equal(0.25f, NormalizedTime(step), 0.03f);
        // The animator is a child of the ship object, so destroying its parent removes the whole
        // ship.
        Object.Destroy(step.transform.parent.gameObject);
        EngineHost.Step();

        game.CurrentLevelSettings.IsStep = false;
        // Once IsStep is false again, a new ship starts from 0.
        Assert.Equal(0f, NormalizedTime(Ship().GetComponentInChildren<Animator>()));
    }

    [Fact]
    public void FireScalesItsFlamesAndPicksTheSoundBySize()
    {
        Fire fire = Make<Fire>();
        AudioSource audio = fire.gameObject.AddComponent<AudioSource>();
        audio.minDistance = 2;
        audio.maxDistance = 10;
        fire.smallFireSund = AudioClip.Create("small", 44100, 1, 44100, false);
        fire.mediumFireSund = AudioClip.Create("medium", 44100, 1, 44100, false);
        fire.bigFireSund = AudioClip.Create("big", 44100, 1, 44100, false);
        Transform flames = Node(fire), smoke = Node(fire);
        // A size of 3, 4, 0 is applied as the local scale of both child nodes. For this size the
        // medium clip is chosen.
        Load(fire, new Dictionary<object, object> { { "Size", new float[] { 3, 4, 0 } } });
        EngineHost.Step();

        Assert.Equal(new Vector3(3, 4, 0), flames.localScale);
        Assert.Equal(new Vector3(3, 4, 0), smoke.localScale);
        Assert.Same(fire.mediumFireSund, audio.clip);
        Assert.True(audio.isPlaying);
        // The expected 10 and 50 are five times the 2 and 10 set on the audio source above.
        Assert.Equal((10f, 50f), (audio.minDistance, audio.maxDistance));
    }

    [Fact]
    public void TheVehicleEnteringAHintsTriggerShowsThatHintOnce()
    {
        StartLevel();
        HintsTrigger trigger = Make<HintsTrigger>();
        // The trigger is placed 40 units along x at the vehicle's own height, so moving the
        // vehicle onto its position puts the vehicle inside the radius of 3.
        trigger.transform.position = new Vector3(-40, game.Vehicle.transform.position.y, 0);
        Load(trigger, new Dictionary<object, object> { { "hintNumber", 2 }, { "triggerRadius", 3f } });
        List<string> shown = new List<string>();
        MessageDisplayManager.Instance.MessageShown += message => shown.Add(message.text);
        Drive();

        // The vehicle enters and leaves the trigger twice, going out to x -80 each time. Hint 2's
        // text is still expected only once.
        for (int i = 0; i < 2; i++)
        {
            game.Vehicle.transform.position = trigger.transform.position;
            EngineHost.Run(0.2f);
            game.Vehicle.transform.position = new Vector3(-80, trigger.transform.position.y, 0);
            EngineHost.Run(0.2f);
        }
        Assert.Equal(new[] { "Park inside the marked place and stop." }, shown);
    }

    [Fact]
    public void AnimatorsTakeTheModeAndTheRidersInput()
    {
        // There is no scene in this test, so a PlayerInput is created for the animators to read.
        Make<PlayerInput>();
        HumanAnimatorController human = Make<HumanAnimatorController>();
        Animator humanAnimator = human.gameObject.AddComponent<Animator>();
        Load(human, new Dictionary<object, object> { { "Mode", (int)HumanAnimatorController.Mode.Yoga } });

        // The quad needs a CarController and a Drivetrain. The controller reads the gear from the
        // Drivetrain.
        GameObject quad = new GameObject("Quad", typeof(CarController), typeof(Drivetrain));
        QuadAnimationController controller = quad.AddComponent<QuadAnimationController>();
        controller.quadAnimator = Child<Animator>(quad.transform);
        controller.driverAnimator = Child<Animator>(quad.transform);
        SmoothInput smooth = ScriptableObject.CreateInstance<SmoothInput>();
        smooth.speed = 2;
        // The Ride state carries a SmoothInput with speed 2, which smooths the quad's parameters.
        // The driver animator gets no smoothing.
        controller.quadAnimator.AddState("Ride", 1f, null, smooth);
        EngineHost.Step();
        Assert.Equal((int)HumanAnimatorController.Mode.Yoga, humanAnimator.GetInteger("Mode"));

        PlayerInput.Instance.Steer = 1;
        PlayerInput.Instance.Throttle = 0.5f;
        quad.GetComponent<Drivetrain>().gear = 2;
        EngineHost.Run(0.2f);
        // The driver receives steer 1 and throttle 0.5 unchanged after 0.2.
        Assert.Equal(1f, controller.driverAnimator.GetFloat("steerInput"));
        Assert.Equal(0.5f, controller.driverAnimator.GetFloat("throttleInput"));
        // The quad's Steer is only partway to 1 after 0.2. The expected range around 0.4 matches
        // speed 2 × 0.2.
        Assert.InRange(controller.quadAnimator.GetFloat("Steer"), 0.3f, 0.45f);
        EngineHost.Run(1);
        Assert.Equal((1f, 0.5f), (controller.quadAnimator.GetFloat("Steer"), controller.quadAnimator.GetFloat("Throttle")));

        // With gear 0 the quad's Throttle settles at -1, even though the input throttle is still
        // 0.5.
        quad.GetComponent<Drivetrain>().gear = 0;
        EngineHost.Run(1);
        Assert.Equal(-1f, controller.quadAnimator.GetFloat("Throttle"));
    }

    [Fact]
    public void StateBehavioursActOnEnterUpdateAndExit()
    {
        Animator animator = Make<Animator>();
        RestetParams reset = ScriptableObject.CreateInstance<RestetParams>();
        reset.paramsToReset.Add(new RestetParams.AnimatorParams { paramName = "open", paramType = RestetParams.ParamTypes.Bool });
        reset.paramsToReset.Add(new RestetParams.AnimatorParams { paramName = "count", paramType = RestetParams.ParamTypes.Int });
        AnimatorRandom random = ScriptableObject.CreateInstance<AnimatorRandom>();
        random.outputParameterName = "random";
        UpdateParam update = ScriptableObject.CreateInstance<UpdateParam>();
        update.floatParamsToUpdate.Add("blend");
        // Idle, two seconds long, resets parameters and randomizes on entry and records its time
        // on exit. Turn, one second long, updates the blend and sets the turn parameters.
        animator.AddState("Idle", 2f, null, reset, random, ScriptableObject.CreateInstance<SetAnimTimeOnExit>());
        animator.AddState("Turn", 1f, null, update, ScriptableObject.CreateInstance<FrontTurn>());
        animator.AddTransition("Idle", "Turn", a => a.GetBool("go"));
        // Nonzero presets make the reset and the randomizing on entering Idle visible.
        animator.SetBool("open", true);
        animator.SetInteger("count", 3);
        animator.SetFloat("random", -1);

        EngineHost.Step();
        Assert.Equal((false, 0), (animator.GetBool("open"), animator.GetInteger("count")));
        Assert.InRange(animator.GetFloat("random"), 0f, 1f);

        // One second into the two-second Idle, the transition fires. SetAnimTimeOnExit then stores
        // about 0.5 in animNormalizedTime.
        EngineHost.Run(1);
        animator.SetBool("go", true);
        EngineHost.Step();
        Assert.Equal(0.5f, animator.GetFloat("animNormalizedTime"), 0.03f);

        // With steerInput at 1, "blend" is about 0.5 after 0.5 and reaches exactly 1 a second
        // later. FrontTurn sets steerSign to 1 and "reverse" to true.
        animator.SetFloat("steerInput", 1);
        EngineHost.Run(0.5f);
        Assert.Equal(0.5f, animator.GetFloat("blend"), 0.03f);
        Assert.Equal(1f, animator.GetFloat("steerSign"));
        Assert.True(animator.GetBool("reverse"));
        EngineHost.Run(1);
        Assert.Equal(1f, animator.GetFloat("blend"));
    }

    [Fact]
    public void RewindRestoresRecordedAnimatorStatesAndVisitedPoints()
    {
        StartLevel();
        Animator animator = Make<Animator>();
        // A four-second state, so the wave is still partway through when its time is sampled.
        animator.AddState("Wave", 4f);
        animator.gameObject.AddComponent<AnimatorStateRecorder>();
        PointOfInterest point = Make<PointOfInterest>();
        point.gameObject.AddComponent<PointOfInterestRecorder>();
        Drive();

        EngineHost.Run(1);
        // The wave time and the unvisited point are captured one second into play. The rewind of
        // 1, made a second later, must return to them.
        float waveTime = NormalizedTime(animator);
        point.IsVisited = true;
        EngineHost.Run(1);
        // The rewind runs as a coroutine on the recorder. The test waits for the recorder to
        // return to Recording and then steps once more before reading.
        GameStateRecorder.Instance.StartCoroutine(GameStateRecorder.Instance.Rewind(1));
        Assert.True(EngineHost.RunUntil(() => GameStateRecorder.Instance.State == GameStateRecorder.RecorderState.Recording, 2));
        EngineHost.Step();

        Assert.False(point.IsVisited);
        Assert.Equal(waveTime, NormalizedTime(animator), 0.03f);
    }

    [Fact]
    public void WheelSwitchesParticleAndSkidmarksByGroundAndPausesOnRewind()
    {
        StartLevel();
        // The renderer lists asphalt first and sand second. Sand is the only material mapped to a
        // ground type.
        Material sand = new Material(Shader.Find("Diffuse")), asphalt = new Material(Shader.Find("Diffuse"));
        GameObject ground = new GameObject("Ground", typeof(BoxCollider), typeof(MeshRenderer));
        ground.GetComponent<BoxCollider>().size = new Vector3(10, 1, 10);
        // The box is 1 high and centered at -0.5, so its top is at 0. The wheel at 0.5 sits just
        // above the top.
        ground.transform.position = new Vector3(100, -0.5f, 0);
        ground.GetComponent<MeshRenderer>().sharedMaterials = new[] { asphalt, sand };

        Wheel wheel = Make<Wheel>();
        wheel.transform.position = new Vector3(100, 0.5f, 0);
        VehicleParticleChanger changer = wheel.gameObject.AddComponent<VehicleParticleChanger>();
        // A mask of -1 includes every layer in the ground check.
        changer.checkMask = -1;
        changer.groundTypeMaterials.Add(new VehicleParticleChanger.GroundTypeMaterial { groundTye = VehicleParticleChanger.GroundType.Sand, materials = new List<Material> { sand } });
        var dust = new VehicleParticleChanger.GroundTypeParticle { groundType = VehicleParticleChanger.GroundType.Sand, skidmark = Make<Skidmarks>(), particle = Make<ParticleSystem>() };
        changer.useParticles.Add(dust);
        Drive();
        EngineHost.Run(1);

        // The sand skidmarks and dust are chosen even though sand is only the renderer's second
        // material.
        Assert.Same(dust.skidmark, wheel.skidmarks);
        Assert.True(dust.particle.isPlaying);
        // The particles pause on the first step of a rewind and play again once the recorder is
        // back in Recording.
        GameStateRecorder.Instance.StartCoroutine(GameStateRecorder.Instance.Rewind(0.5f));
        EngineHost.Step();
        Assert.False(dust.particle.isPlaying);
        Assert.True(EngineHost.RunUntil(() => GameStateRecorder.Instance.State == GameStateRecorder.RecorderState.Recording, 2));
        Assert.True(dust.particle.isPlaying);
    }

    private static TimeProperties Lighting(float grey)
    {
        // One grey value drives the ambient top color, the exposure and the light color, so each
        // time of day is told apart by its number.
        return new TimeProperties
        {
            grad1 = new Color(grey, grey, grey, 1), grad2 = Color.black, grad3 = Color.black, fogCol = Color.red,
            skybox = new Material(Shader.Find("Skybox/Cubemap")), skyboxExposure = grey, lightColor = new Color(grey, grey, grey, 1)
        };
    }

    [Fact]
    public void LevelLoadAppliesTheLightingOfTheHour()
    {
        // The device class is saved here and restored at the end, because DevicePerformance is a
        // shared instance.
        DevicePerformanceClass deviceClass = DevicePerformance.Instance.PerformanceClass;
        DevicePerformance.Instance.SetPerformanceClass(DevicePerformanceClass.Fast);
        RealTimeManager manager = Make<RealTimeManager>();
        manager.Day = Lighting(0.8f);
        manager.Afternoon = Lighting(0.6f);
        manager.Night = Lighting(0.2f);
        Light sun = Make<Light>();
        StartLevel();

        int hour = DateTime.Now.Hour;
        // The expected set follows the hour: 7 to 14 is Day, 3 to 6 and 15 to 18 are Afternoon,
        // and the rest is Night. For example, hour 16 gives Afternoon and hour 2 gives Night.
        TimeProperties expected = hour >= 7 && hour < 15 ? manager.Day : hour >= 3 && hour < 19 ? manager.Afternoon : manager.Night;
        Assert.Same(expected.skybox, RenderSettings.skybox);
        Assert.Equal(expected.skyboxExposure, RenderSettings.skybox.GetFloat("_Exposure"));
        Assert.Equal(expected.lightColor, sun.color);
        Assert.Equal(expected.grad1, RenderSettings.ambientSkyColor);

        // Slow devices get 1.3 times brighter ambient light, applied again on restart.
        DevicePerformance.Instance.SetPerformanceClass(DevicePerformanceClass.Slow);
        game.RestartLevel();
        Assert.Equal(expected.grad1 * 1.3f, RenderSettings.ambientSkyColor);
        DevicePerformance.Instance.SetPerformanceClass(deviceClass);
    }
}
