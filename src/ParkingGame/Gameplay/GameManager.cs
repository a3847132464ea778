/*
 * Drives one play session from loading to the end screen as a single scene-wide instance, reached
 * through Instance. A load runs through LoadLevel, then the LoadingSequence coroutine, then
 * WaitForAwakesAndSignalLevelLoaded, and then waits for the driver's input before play starts.
 * While playing, Update counts elapsed time, and a time-out or a crash sets the state to
 * CheckingContinue and hands control to CrashHandling. CrashHandling reports back once through
 * ShouldGameEnd, and the outcome either resumes play with more time or plays the end animation.
 * After the end animation come an optional story dialog and the end screen, which saves scores.
 * Pausing and bullet time share lastTimeScale, which holds the time scale to restore on resume.
 */
using UnityEngine;
using System.Collections;
using ParkingGame.GameConfiguration;
using System;
using ParkingGame;
using ParkingGame.Levels;
using ParkingGame.Scoring;
using Settings;
using ParkingGame.VehicleSettings;
using ParkingGame.Cameras;
using ParkingGame.Story;
using System.Linq;
using System.Collections.Generic;

using IAP;
using PluginAgents;

namespace ParkingGame.Gameplay
{
    /// <summary>
    /// Every change of GameState raises GameStateChanged. Most of the flow is split across
    /// coroutines and one-shot handlers that unsubscribe themselves, so the order of the state
    /// changes matters more than the order of the methods.
    /// </summary>
    public class GameManager : MonoBehaviour
	{
        /// <summary>
        /// Set to true only in ShowEndScreen after a finished run, and never cleared here, so the
        /// end story plays at most once for the life of this object.
        /// </summary>
        private bool wasFinished = false;

		public float unitToKm = 1.8f;
        /// <summary>
        /// LoadLevel sets this to true on every load. WaitForAwakesAndSignalLevelLoaded reads it to
        /// run shader setup and the start story once per load, then clears it.
        /// </summary>
        private bool isFirstStart = true;
        /// <summary>
        /// Records whether the extra-time item was already owned when the time-out continue began.
        /// HandleShouldGameEndContinue compares it with the current ownership to detect a purchase
        /// made during the prompt.
        /// </summary>
        private bool outOfTimeIAPState = false;

		/// <summary>
		/// The time scale to restore when gameplay is unpaused. It is also the value the
		/// bullet-time ramp climbs back to.
		/// </summary>
		private float lastTimeScale = 1;
		/// <summary>
		/// Measured in real seconds, because the ramp uses realtimeSinceStartup and is not slowed
		/// by the scale it changes.
		/// </summary>
		[SerializeField] private float bulletTimeDuration = 3;
		private readonly string levelURL = "http://levels.example/AdManager/Levels/";
        /// <summary>
        /// While this is true, IsPaused stays false even when timeScale is 0, so the ramp's
        /// starting scale of zero is not reported as a pause.
        /// </summary>
        private bool bulletTimeActive = false;

		/// <summary>
		/// These three values are copied from the game config by ResetStateParams on every load.
		/// </summary>
		private ParkingGame.GameConfiguration.ScoringMode scoringMode;
		private ParkingGame.GameConfiguration.TimeoutBehaviour timeoutBehaviour;
		private ParkingGame.GameConfiguration.TimeFlow timeFlow;

		private GameState gameState;
		
        /// <summary>
        /// The scenery is reloaded only when its name differs from this one and no Unity scene was
        /// loaded, so restarting the same level keeps the current scenery.
        /// </summary>
        private string lastLoadedScenery = null;
        /// <summary>
        /// Step 0 is the main level. Higher numbers are keys into MainLevelSetting.LevelSteps.
        /// </summary>
        private int currentStep = 0;
        /// <summary>
        /// Step levels are not in the level list without steps, so loading a step reuses this index
        /// to keep scores and unlocks tied to the main level.
        /// </summary>
        private int mainLevelIndex = -1;

		private static GameManager instance;

        public Vehicle Vehicle { get; private set; }
		public Trailer Trailer { get; private set; }
		public Trailer[] Trailers { get; private set; }
        public VehicleSize VehicleSize { get; private set; }
		public GameFinishMonitor FinishMonitor { get; private set; }
		public EndGameAnimation EndGameAnimation { get; private set; }
        
        /// <summary>
        /// Indexed by LevelIndex, and reloaded by ReloadCurrentLevelsData for the current mode,
        /// difficulty and vehicle.
        /// </summary>
        public List<LevelScoreData> CurrentModeScoreData { get; private set; }
		public LevelSettings CurrentLevelSettings { get; private set; }
        public LevelSettings MainLevelSetting {get; private set;}
		public int LevelIndex { get; private set; }
		
		public IScore Score { get; private set; }

		public bool IsLevelLoaded { get; private set; }
		public bool IsLoadingLevel { get; private set; }
		public bool IsGameStarted { get; private set; }

		public GameResult GameResult { get; private set; }

        public bool NextWasUnlocked { get; private set; }
		public bool NextUnlocked { get; private set; }

		/// <summary>
		/// Advanced by Update while the game is started, and also during the end animation.
		/// </summary>
		public float ElapsedTime { get; set; }
		/// <summary>
		/// True when the level's TargetTime is negative. In that case penalties are ignored and the
		/// time-out check in Update never fires.
		/// </summary>
		public bool IsInfiniteTime { get; private set; }

		public float BestTime { get; private set; }
        public float BestTimeDefault { get; private set; }
		public float BestLevelTime { get; private set; }
        public float BestLevelTimeDefault { get; private set; }

        /// <summary>
        /// Grows when the player continues after a time-out or a crash, and is reset from the level
        /// settings on each fresh load.
        /// </summary>
        public float TimeLimit { get; private set; }
        public float TimeLimitDefault { get; private set; }
        public float PenaltyTime { get; private set; }

        /// <summary>
        /// The last index found for a level in the list. It is used when the current level name is
        /// not in that list, for example a step level.
        /// </summary>
        private int lastFoundLevelIndex;
        public string ParentLevelName = "";

		public GameState GameState
		{
			get
			{
				return gameState;
			}
			private set
			{
				// The event fires only on a real change, so setting the same state again raises
				// nothing.
				if (gameState != value)
				{
					gameState = value;
					OnGameStateChanged(value);
				}
			}
		}

		/// <summary>
		/// Example: with TimeLimit 60, ElapsedTime 50 and PenaltyTime 15, the difference is -5, so
		/// TimeUp fires and the result is 0. Every read made while the difference is at or below
		/// zero fires TimeUp again, including the read in Update each frame.
		/// </summary>
		public float TimeLeft
		{
			get
			{
				if((TimeLimit-(ElapsedTime + PenaltyTime)) <= 0)
                {
                    OnTimeUp();
                }
                return Mathf.Max(0, TimeLimit - (ElapsedTime + PenaltyTime));
			}
		}

		public bool IsPaused
		{
			get
			{
                // Bullet time also sets timeScale to 0 at its start, so the flag is needed to tell
                // that case apart from a real pause.
                return (Time.timeScale == 0 && !bulletTimeActive);
			}
		}

		public LevelScoreData CurrentScoreData
		{
			get
			{
				// Returns null when LevelIndex is past the end of the score list, for example when
				// the list is shorter than the level list.
				if (CurrentModeScoreData.Count > LevelIndex)
				{
					return CurrentModeScoreData[LevelIndex];
				}

				return null;
			}
		}

		/// <summary>
		/// Only the first instance initializes itself. If the Instance getter has already found
		/// this object, instance is set and Awake skips the work that the getter already did.
		/// </summary>
		private void Awake()
		{
			if (instance == null)
			{
				InitSceneComponents();

				instance = this;
                OnInstanceInit();
			}
		}

		/// <summary>
		/// Looks up the scene object on first access, even before its Awake runs. Once found, it
		/// initializes that object and raises InstanceInit.
		/// </summary>
		public static GameManager Instance
		{
			get
			{
				if (instance == null)
				{
                    instance = FindObjectOfType(typeof(GameManager)) as GameManager;
					// Search the scene for a GameManager object
					if (instance != null)
					{
						instance.InitSceneComponents();
						OnInstanceInit();
					}
				}
                
				return instance;
			}
		}

		private void Start()
		{
            // The unlock handlers are subscribed before the first load, so unlocks that happen
            // during loading still refresh NextUnlocked.
            LevelScoreDataManager.Instance.AllLevelsUnlocked += HandleAllLevelsUnlocked;
            LevelScoreDataManager.Instance.LevelUnlocked += HandleLevelUnlocked;
            LoadLevel();
		}

        /// <summary>
        /// Resets timeScale to 1 so a pause or bullet time does not carry over after this object is
        /// gone. It also removes the handlers that point at this instance.
        /// </summary>
        void OnDestroy()
        {
            Time.timeScale = 1;
            if (LevelScoreDataManager.Instance != null)
            {
                LevelScoreDataManager.Instance.AllLevelsUnlocked -= HandleAllLevelsUnlocked;
                LevelScoreDataManager.Instance.LevelUnlocked -= HandleLevelUnlocked;
            }

            if(this.EndGameAnimation != null)
            {
                this.EndGameAnimation.AnimationFinished -= HandleEndGameAnimationFinished;
            }
        }

        /// <summary>
        /// Finds the end animation once and subscribes to it. PlayEndGameAnimation calls
        /// EndGameAnimation.Play without a null check, so the scene is expected to contain one.
        /// </summary>
        void InitSceneComponents()
        {
            EndGameAnimation = FindObjectOfType(typeof(EndGameAnimation)) as EndGameAnimation;

            if(EndGameAnimation != null)
            {
                EndGameAnimation.AnimationFinished += HandleEndGameAnimationFinished;
            }
        }
 

        /// <summary>
        /// The arguments are ignored. Any unlock simply reloads the score data and recomputes
        /// NextUnlocked.
        /// </summary>
        void HandleLevelUnlocked(GameMode mode, GameDifficulty difficulty, VehicleType vehicleType, int levelIndex)
        {
            ReloadCurrentLevelsData();
        }

        void HandleAllLevelsUnlocked()
        {
            ReloadCurrentLevelsData();
        }

        private void Update()
		{
			// Time keeps counting during the end animation, so ElapsedTime there includes the
			// animation's length.
			if (IsGameStarted || GameState == GameState.EndGameAnimation)
			{
				CalculateGameTime();
			}

            // The time-out continue starts only when time runs down, the config ends the game on
            // time-out, the level is not infinite, and the state is Playing.
            if (IsGameStarted && timeFlow == TimeFlow.Decrease && 
                TimeLeft <= 0 && 
                timeoutBehaviour == TimeoutBehaviour.EndGame && GameState == GameState.Playing && !IsInfiniteTime &&
                GameState != GameState.CheckingContinue)
			{
                // Setting the state first stops this block from running again on the next frame
                // while CrashHandling decides.
                GameState = GameState.CheckingContinue;
				// The handler is subscribed before HandleContinue is called, so a result reported
				// at once is still received.
				CrashHandling.Instance.ShouldGameEnd += HandleShouldGameEndContinue;
                outOfTimeIAPState = StoreManager.Instance.ItemPurchuaseCheck(IAPItemID.iap_more_time);
				CrashHandling.Instance.HandleContinue();
			}
		}

		private void OnApplicationQuit()
		{
			// Restores the saved time scale and unpauses the audio before the app quits.
			PauseLevel(false);
		}

        /// <summary>
        /// With combineTime set to true, which is used for step levels, the elapsed time, penalty
        /// time and Score object carry over from the previous step. Only the limits are read again.
        /// </summary>
        private void ResetStateParams(bool combineTime = false)
        {
			CurrentLevelSettings = SetLevelSettings(LevelDataManager.Instance.LastLoadedLevelData);

			if (CurrentLevelSettings != null)
			{

                // A remote parameter overrides the configured multiplier applied to the level's
                // target time.
                float timeLimitMultiplier = PluginManagerUtil.GetRemoteParameterFloat(RemoteParamName.GAME_CONFIG_TIME_LIMIT_MULTIPLAYER, GameConfigDataManager.Instance.Config.TimeSettings.TimeLimitMultiplier);

				IsInfiniteTime = CurrentLevelSettings.TargetTime < 0;
				BestTime = Mathf.Abs(CurrentLevelSettings.TargetTime);
                // Example: TargetTime 45 with multiplier 1.5 gives BestTime 45 and TimeLimit =
                // ceil(67.5) = 68. TargetTime -45 gives the same numbers but marks the level as
                // infinite.
                TimeLimit = Mathf.Ceil(BestTime * timeLimitMultiplier);

                // When a DefaultTimeLimit parameter is present, it sets the default values.
                // TimeLimitDefault is then not rounded up, unlike TimeLimit.
                if (CurrentLevelSettings.LevelParameters.ContainsKey(LevelSettingsParameters.DefaultTimeLimit))
                {
                    TimeLimitDefault = (float)CurrentLevelSettings.LevelParameters[LevelSettingsParameters.DefaultTimeLimit] * timeLimitMultiplier;
                    BestTimeDefault = (float)CurrentLevelSettings.LevelParameters[LevelSettingsParameters.DefaultTimeLimit];
                }
                else
                {
                    BestTimeDefault = BestTime;
                    TimeLimitDefault = TimeLimit;
                }

				if (!combineTime)
				{
					ElapsedTime = 0;
                    PenaltyTime = 0;
				}
			}

            // This clears the value that ReloadCurrentLevelsData computed earlier in the same
            // load. It is set again when the score is saved or when an unlock event arrives.
            NextWasUnlocked = NextUnlocked = false;

			IsGameStarted = false;
            timeFlow = GameConfigDataManager.Instance.Config.TimeSettings.TimeFlow;
			timeoutBehaviour = GameConfigDataManager.Instance.Config.TimeSettings.TimeoutBehaviour;
			scoringMode = GameConfigDataManager.Instance.Config.ScoringMode;
            lastTimeScale = 1;

			if (!combineTime)
			{
				// Picks the scoring class from the config on each fresh start. Any unmatched mode
				// uses LevelScore.
				switch (scoringMode)
				{
					case ScoringMode.ReversedTime:
						Score = new ReverseTimeScore();
						break;
					case ScoringMode.Drift:
						Score = new DriftLevelScore();
						break;
					case ScoringMode.Comfort:
						Score = new ComfortScore();
						break;
					default:
						Score = new LevelScore();
						break;
				}
			}
        }

		private void StartWaitingForPlayer()
		{
            // A vehicle that can already drive waits for throttle or brake input. Otherwise play
            // starts as soon as it becomes able to drive.
            if (Vehicle.CanDrive)
            {
                StartCoroutine("WaitForThrottle");
            }
            else
            {
                StartCoroutine("WaitForThrottleDelayedStart");
            }
		}

		/// <summary>
		/// Resolves LevelIndex, loads this mode's score data, recomputes NextUnlocked, and raises
		/// LevelDataReloaded.
		/// </summary>
		public void ReloadCurrentLevelsData(bool includeSteps = false)
		{
			string[] levelNames;

            if (!includeSteps)
            {
                levelNames = LevelDataManager.Instance.GetLevelList(GameSettings.Instance.levelSettings.GameMode, false);
                LevelIndex = Array.IndexOf(levelNames, GameSettings.Instance.levelSettings.LevelName);
                // A name missing from the list gives an index of -1. The last valid index is used
                // instead, so LevelIndex never stays negative.
                if (LevelIndex < 0)
                {
                    LevelIndex = lastFoundLevelIndex;
                    mainLevelIndex = LevelIndex;
                }
                else
                {
                    lastFoundLevelIndex = LevelIndex;
                    mainLevelIndex = LevelIndex;
                }
            }
            else
            {
                levelNames = LevelDataManager.Instance.GetLevelList(GameSettings.Instance.levelSettings.GameMode, true);
                // For steps, the index of the main level is reused instead of searching the list
                // that includes steps.
                LevelIndex = mainLevelIndex;
            }
                
			CurrentModeScoreData = LevelScoreDataManager.Instance.LoadModeScores(
					GameSettings.Instance.levelSettings.GameMode,
					GameSettings.Instance.levelSettings.GameDifficulty,
					GameSettings.Instance.levelSettings.VehicleType);
            
            UnlockNextLevelCheck();

			OnLevelDataReloaded();
		}

		/// <summary>
		/// With isStep set to false, the level named in GameSettings is loaded and recorded as the
		/// parent. With isStep set to true, the next step is loaded if one exists; otherwise the
		/// call does nothing.
		/// </summary>
		public void LoadLevel(bool isStep = false)
		{
            
			if (!isStep)
            {
                LoadLevel(
                    GameSettings.Instance.levelSettings.LevelName,
                    GameSettings.Instance.levelSettings.SceneryName,
                    GameSettings.Instance.levelSettings.GameMode,
                    GameSettings.Instance.levelSettings.GameDifficulty,
                    GameSettings.Instance.levelSettings.VehicleType, false);
                ParentLevelName = GameSettings.Instance.levelSettings.LevelName;
            }
            else if (HasNextStep())
            {
                currentStep++;
                string levelName;
                // HasNextStep has already confirmed the key exists, so levelName is set here. It
                // is also written back to GameSettings so later reloads see the step's name.
                MainLevelSetting.LevelSteps.TryGetValue(currentStep, out levelName);
                GameSettings.Instance.levelSettings.LevelName = levelName;
                
                LoadLevel(
                    GameSettings.Instance.levelSettings.LevelName,
                    GameSettings.Instance.levelSettings.SceneryName,
                    GameSettings.Instance.levelSettings.GameMode,
                    GameSettings.Instance.levelSettings.GameDifficulty,
                    GameSettings.Instance.levelSettings.VehicleType, true);
            }
		}
        
        /// <summary>
        /// Depends on MainLevelSetting, which is set only after the first non-step load reaches
        /// ReloadOnMainLevel.
        /// </summary>
        public bool HasNextStep()
        {
            return MainLevelSetting.LevelSteps.ContainsKey(currentStep + 1);
        }

        /// <summary>
        /// Marks the just-loaded level as the main level, resets the step count, and sets the
        /// garage's current vehicle type from the level's position in the list.
        /// </summary>
        private void ReloadOnMainLevel()
        {
            MainLevelSetting = CurrentLevelSettings;
            Garage.GarageConfigDataManager.Instance.Config.CurrentVehicleType = GetVehicleTypeByLevelName(MainLevelSetting.LevelName, VehicleType.ClassicAmerican);
            currentStep = 0;
        }

        /// <summary>
        /// Levels are taken in groups of five, and each group maps to one entry in the vehicle
        /// order. Example: a match at i = 7 gives k = 2, so i becomes 5 and the result is entry 5 /
        /// 5 = 1. A match at i = 10 returns entry 2 directly. If no level matches, the given
        /// default is returned.
        /// </summary>
        private VehicleType GetVehicleTypeByLevelName(string levelName, VehicleType defaultVehicleType)
        {
            for(int i = 0; i < ListManager.levelsWithousSubs.Length; i++)
            {
                if (ListManager.levelsWithousSubs[i].Key == levelName)
                {
                    if (i % 5 == 0)
                    {
                        return IAPStoreData.IAPvehicleTypesOrder[i / 5];
                    }
                    else
                    {
                        int k = i % 5;
                        i = i - k;
                        return IAPStoreData.IAPvehicleTypesOrder[i / 5];
                    }
                }
            }
            return defaultVehicleType;
        }

		private void LoadLevel(string levelName, string sceneryName, GameMode gameMode, GameDifficulty gameDifficulty, VehicleType vehicleType, bool isStep = false)
		{
			// IsLoadingLevel is cleared only in SignalLoadingFinished, so any second load
			// requested before loading completes is rejected with a warning.
			if (!IsLoadingLevel)
			{
                isFirstStart = true;
                // Resets timeScale and lastTimeScale to 1 so a load started while paused or in
                // bullet time begins at normal speed.
                Time.timeScale = 1;
                lastTimeScale = Time.timeScale;
                if (!isStep)
                {
                    ReloadCurrentLevelsData();
                }
                else
                {
                    ReloadCurrentLevelsData(true);
                }
                
				GameState = GameState.LoadingLevel;

				Debug.Log("Load level " + levelName + " Mode:" + gameMode + " Difficulty" + gameDifficulty + " Vehicle:" + vehicleType);

				// Records what is actually being loaded, kept separately from levelSettings, which
				// holds what was requested.
				GameSettings.Instance.loadedLevelSettings.GameDifficulty = gameDifficulty;
				GameSettings.Instance.loadedLevelSettings.GameMode = gameMode;
				GameSettings.Instance.loadedLevelSettings.LevelName = levelName;
				GameSettings.Instance.loadedLevelSettings.VehicleType = vehicleType;

                IsLoadingLevel = true;

				if (!isStep)
                {
                    StartCoroutine(LoadingSequence(levelName, sceneryName, gameMode, gameDifficulty, vehicleType));
                }
                else
                {
                    StartCoroutine(LoadingSequence(levelName, sceneryName, gameMode, gameDifficulty, vehicleType, true));
                }
			}
			else
			{
				Debug.LogWarning("Loading of level already in progress. Wait for it to finish to load again");
			}
		}

		/// <summary>
		/// Runs in this order: preload event, optional scenery load, level data load, vehicle
		/// settings, finish monitor lookup, state reset, then the vehicle-loaded and level-loaded
		/// signals. Each group of steps is separated by a few frames.
		/// </summary>
		private IEnumerator LoadingSequence(string levelName, string sceneryName, GameMode gameMode, GameDifficulty gameDifficulty, VehicleType vehicleType, bool isStep = false)
		{
			OnLevelPreload();

			if (string.IsNullOrEmpty(UnitySceneManager.LastLoadedScene) && lastLoadedScenery != sceneryName)
			{
				yield return 0;

				SceneryDataManager.Instance.LoadScenery( sceneryName );
                lastLoadedScenery = sceneryName;
			}

			// Gives the scenery a few frames before the level data is built.
			yield return StartCoroutine(Util.WaitForFrames(3));

            if (!isStep)
            {
                LevelDataManager.Instance.LoadLevel(levelName, gameMode, vehicleType);
            }
            else
            {
                LevelDataManager.Instance.LoadLevel(levelName, gameMode, vehicleType, true);
            }
            
            
			VehicleSettingsManager.Instance.LoadVehicleSettings(gameDifficulty, vehicleType);

			// The finish monitor is looked up and subscribed only once. Later loads keep the first
			// one found.
			if (FinishMonitor == null)
			{
                FinishMonitor = FindObjectOfType(typeof(GameFinishMonitor)) as GameFinishMonitor;

				if (FinishMonitor != null)
				{
					FinishMonitor.FinishGame += HandleFinishGame;
				}
			}

            if (!isStep)
            {
                // ResetStateParams reads LastLoadedLevelData, so it must run after the level data
                // is loaded. ReloadOnMainLevel copies the CurrentLevelSettings that
                // ResetStateParams produces.
                ResetStateParams();
                ReloadOnMainLevel();
            }
            else
            {
                ResetStateParams(true);
            }

			// wait for vehicle to initialize before resetting
			yield return StartCoroutine(Util.WaitForFrames(3));

            OnVehicleLoaded();

            // Started by name, like the other coroutines here that are started with a string.
            StartCoroutine("WaitForAwakesAndSignalLevelLoaded");
        }

		/// <summary>
		/// Points LevelIndex and GameSettings at the named level before starting the download, then
		/// marks the level as not loaded until the download signals otherwise.
		/// </summary>
		public void LoadLevelWWW(string levelName, Action<string> downloadCallback)
		{
			string[] levelNames = LevelDataManager.Instance.GetLevelList(GameSettings.Instance.levelSettings.GameMode, false);
			LevelIndex = Array.IndexOf(levelNames, levelName);
			GameSettings.Instance.levelSettings.LevelName = levelName;

			OnLevelPreload();

			IsLevelLoaded = false;

			StartCoroutine(LoadLevelFromWWW(levelName, downloadCallback));
		}

		private IEnumerator LoadLevelFromWWW(string levelName, Action<string> downloadCallback)
		{
			Debug.Log("START REQUEST:" + levelURL + levelName + ".txt");
			WWW dataRequest = new WWW(levelURL + levelName + ".txt");
			yield return dataRequest;

			// When the request returns an error, the callback is told of it, and IsLevelLoaded
			// stays false.
			if (string.IsNullOrEmpty(dataRequest.error))
			{
				LevelData levelData = Serializer.Deserialize<LevelData>(dataRequest.bytes);
				if (levelData != null)
				{
					LevelDataManager.Instance.LoadLevel(levelData);
					downloadCallback.Invoke(null);
				}
				else
				{
					downloadCallback.Invoke("Serialization error");
					yield break;
				}
				// As after a normal load: fresh state, the downloaded level as the main level (so a
				// restart reloads it), then the new level's finish monitor and vehicle.
				ResetStateParams();
				ReloadOnMainLevel();
				yield return StartCoroutine(Util.WaitForFrames(3));
				FinishMonitor = FindObjectOfType(typeof(GameFinishMonitor)) as GameFinishMonitor;
				if (FinishMonitor != null)
				{
					FinishMonitor.FinishGame += HandleFinishGame;
				}
				OnVehicleLoaded();

				// Reuses the normal finishing path, so the start story and waiting for the player
				// also apply to downloaded levels.
				StartCoroutine("WaitForAwakesAndSignalLevelLoaded");
			}
			else
			{
				downloadCallback.Invoke(dataRequest.error);
			}
		}

		public void RestartLevel()
		{
            // GameRestart fires before the state changes, so listeners still see the state the
            // level had when it was running.
            OnGameRestart();
            GameState = GameState.RestartingLevel;

			if (this.EndGameAnimation != null && this.EndGameAnimation.IsPlaying)
			{
				this.EndGameAnimation.Stop();
			  
			}

			if (LevelDataManager.Instance.LastLoadedLevelData != null)
			{                
                // The current vehicle is destroyed before the reload, which then spawns a new one.
                LevelDataManager.Instance.DestroyVehicle();
				ForceFullLevelRestart();
			}
			else
			{
				Debug.LogError("Cannot restart. Level was not loaded");
			}
		}

		/// <summary>
		/// Applies the modifiers for the selected difficulty to the level's stored settings.
		/// </summary>
		private LevelSettings SetLevelSettings(LevelData levelData)
		{
			return LevelSettingsModifierManager.Instance.ModifySettings(levelData.Settings, GameSettings.Instance.levelSettings.GameDifficulty);
		}

		/// <summary>
		/// A restart always goes back to step 0 of the main level, even when it is requested during
		/// a later step.
		/// </summary>
		private void ForceFullLevelRestart()
		{
			GameSettings.Instance.levelSettings.LevelName = MainLevelSetting.LevelName;
            currentStep = 0;
			LoadLevel();
		}

		private IEnumerator WaitAndResetElements()
		{
            ResetStateParams();

			// wait for vehicle to initialize before resetting
			yield return StartCoroutine(Util.WaitForFrames(3));

			foreach (var element in LevelElementManager.Instance.Elements)
			{
				element.SetCollidersState(true);
				element.ResetTransformToDefault();
				element.ResetObjectState();
			}

            NestedLevelElement[] sceneryElements = SceneryDataManager.Instance.GetAllElements();

            foreach (var element in sceneryElements)
            {
                element.ResetObjectState();
            }

			yield return StartCoroutine(Util.WaitForFrames(3));

			if (LevelDataManager.Instance.ReloadVehicle() != null)
			{
				OnVehicleLoaded();
			}

			StartCoroutine("WaitForAwakesAndSignalLevelLoaded");
		}

		/// <summary>
		/// Waits two extra frames on the first start before setting device shaders, then three
		/// frames on every start before unpausing.
		/// </summary>
		private IEnumerator WaitForAwakesAndSignalLevelLoaded()
		{
            if (isFirstStart)
            {
	            yield return StartCoroutine(Util.WaitForFrames(2));
                Performance.DevicePerformance.Instance.SetShaders();
            }

            yield return StartCoroutine(Util.WaitForFrames(3));

			// Setting this to 1 first makes PauseLevel(false) restore normal speed whatever scale
			// was saved before.
			lastTimeScale = 1;

			PauseLevel(false);
			MenuManager.Instance.CloseMenu("Loading");

            if (isFirstStart)
            {
                isFirstStart = false;

                // When a start story exists, it plays first, and loading is signalled only after
                // its dialog finishes.
                if (StoryManager.Instance != null && StoryManager.Instance.HasStartStory)
                {
                    StoryManager.Instance.DialogFinished += HandleStartDialogFinished;
                    StoryManager.Instance.PlayDialog(StoryManager.DialogType.Start);
                }
                else
                {
                    SignalLoadingFinished();
                }
            }
            else
            {
                SignalLoadingFinished();
            }
		}

		/// <summary>
		/// Clears the loading guard, raises LevelLoaded, and begins waiting for the driver, in that
		/// order.
		/// </summary>
		private void SignalLoadingFinished()
		{
			GameState = GameState.WaitingForPlayer;
			IsLoadingLevel = false;
			OnLevelLoaded();
			StartWaitingForPlayer();
		}

		private void HandleStartDialogFinished()
		{
			// The handler removes itself, so the start dialog completes loading only once.
			StoryManager.Instance.DialogFinished -= HandleStartDialogFinished;
			SignalLoadingFinished();
		}

		/// <summary>
		/// Starts play at once, without waiting for throttle input.
		/// </summary>
		public void StartGame()
		{
			GameState = GameState.Playing;
			IsGameStarted = true;
			OnGameStarted();
		}

        private void OpenHelpFirstTime()
        {
            if (PluginAgents.RemotePrefsAgent.GetInt(PrefNamesInt.WasHelpOpened.ToString()) == 0)
            {
                MenuManager.Instance.MenuClosed += HandleMenuClosed;
                MenuManager.Instance.OpenMenu("Help");
                PauseLevel(true);
                PluginAgents.RemotePrefsAgent.SetInt(PrefNamesInt.WasHelpOpened.ToString(), 1);
            }
        }

        private void HandleMenuClosed(MenuWindow window)
        {
            if (window.name == "Help")
            {
                MenuManager.Instance.MenuClosed -= HandleMenuClosed;
                PauseLevel(false);
            }
        }

		private IEnumerator WaitForThrottle()
		{
			// Skips one frame so input held over from the previous frame is read fresh.
			yield return null;

			// Waits until throttle or brake is non-zero and the vehicle can drive.
			while ((PlayerInput.Instance.Throttle == 0 && PlayerInput.Instance.Brakes == 0) || Vehicle.CanDrive == false)
			{
				yield return null;
			}

			GameState = GameState.Playing;
			IsGameStarted = true;
			OnGameStarted();
		}

        private IEnumerator WaitForThrottleDelayedStart()
        {
            // Unlike WaitForThrottle, no input is needed here. Play starts as soon as the vehicle
            // can drive.
            while (Vehicle.CanDrive == false)
            {
                yield return null;
            }

            GameState = GameState.Playing;
            IsGameStarted = true;
            OnGameStarted();
        }

		private void CalculateGameTime()
		{
			ElapsedTime += Time.deltaTime;
		}

		/// <summary>
		/// Penalties are ignored when time is infinite, and TimePenaltyApplied fires only when a
		/// penalty is actually added.
		/// </summary>
		public void ApplyTimePenalty(float penalty)
		{
			if (IsInfiniteTime == false)
			{
                PenaltyTime += penalty;
				OnTimePenaltyApplied(penalty);
			}
		}

        /// <summary>
        /// Adds the value directly to the current limit, which raises TimeLeft by the same amount.
        /// </summary>
        public void IncreaseTimeLimit(float value)
        {
            TimeLimit += value;
        }

		/// <summary>
		/// The handler removes itself, so each time-out prompt is handled once. A cancel leaves the
		/// state at CheckingContinue and changes nothing else.
		/// </summary>
		private void HandleShouldGameEndContinue(CrashHandling.CrashHandlingResult result)
		{
			CrashHandling.Instance.ShouldGameEnd -= HandleShouldGameEndContinue;

			if (result == CrashHandling.CrashHandlingResult.CrashHandlingCanceled)
			{
				return;
			}

			if (result == CrashHandling.CrashHandlingResult.CrashHandlingFailed)
			{
                PlayEndGameAnimation(GameResult.Failed);
			}
			else
			{
				// Time is added only when the clock is still at zero at the moment the result
				// arrives.
				if (TimeLeft == 0)
				{
                    Debug.Log("SHOULD GAME END TIME " + result);
                    float timeIncrease = 0;
                    

                    // If the item was bought during the prompt, the bonus is the default limit
                    // times the multiplier minus one. Example: default 40 with multiplier 1.5 adds
                    // 20. Otherwise the remote or configured continue value is added.
                    if (!outOfTimeIAPState && StoreManager.Instance.ItemPurchuaseCheck(IAPItemID.iap_more_time))
                    {
                        timeIncrease = TimeLimitDefault * (LevelSettingsModifierManager.Instance.GetIAPTimeMultiplier()-1);
                    }
                    else
                    {
                        timeIncrease = PluginManagerUtil.GetRemoteParameterFloat(RemoteParamName.CONTINUE_TIME_INCREASE, GameConfigDataManager.Instance.Config.TimeSettings.ContinueTimeIncrease);
					}

                    GameState = GameState.Playing;

					TimeLimit += timeIncrease;
				}
			}
		}

		/// <summary>
		/// Handles the result of a crash continue. Failure ends the game; any other result except a
		/// cancel resumes play.
		/// </summary>
		private void HandleShouldGameEndCrash(CrashHandling.CrashHandlingResult result)
		{
			CrashHandling.Instance.ShouldGameEnd -= HandleShouldGameEndCrash;

			if (result == CrashHandling.CrashHandlingResult.CrashHandlingCanceled)
			{
				return;
			}

			if (result == CrashHandling.CrashHandlingResult.CrashHandlingFailed)
			{
                PlayEndGameAnimation(GameResult.Failed);
			}
			else
			{
				// Tops the clock up to the crash bonus instead of adding the full bonus. Example:
				// with a bonus of 10 and 4 seconds left, 6 is added, leaving 10. With 12 seconds
				// left, nothing is added.
				if (timeFlow == TimeFlow.Decrease)
				{
                    float crashTimeIncrease = PluginManagerUtil.GetRemoteParameterFloat(RemoteParamName.CRASH_CONTINUE_TIME_BONUS, 10);
					if (TimeLeft < crashTimeIncrease)
					{
						TimeLimit += crashTimeIncrease - TimeLeft;
					}
				}

				GameState = GameState.Playing;
			}
		}

		/// <summary>
		/// The state check ignores further collisions while a crash decision is still pending.
		/// </summary>
		private void HandleVehicleCollision(Collision collision)
		{
			if (GameState != GameState.CheckingContinue)
			{
				GameState = GameState.CheckingContinue;
				CallCrashHandling();
			}
		}

		private void HandleLookAtAnimationFinished()
		{
			CameraSettingsManager.Instance.CarCamera.LookAtAnimationFinished -= HandleLookAtAnimationFinished;
			CameraSettingsManager.Instance.CarCamera.StartLookFromAnimation();
		}

		/// <summary>
		/// This overload has no state guard, so callers set CheckingContinue before calling it.
		/// </summary>
		private void CallCrashHandling()
		{
			CrashHandling.Instance.ShouldGameEnd += HandleShouldGameEndCrash;
			CrashHandling.Instance.HandleCrash(CrashHandling.CrashContext.RegularCrash);
		}

		/// <summary>
		/// Guarded version used with a caller-given crash context.
		/// </summary>
		public void CallCrashHandling(CrashHandling.CrashContext context)
		{
			if (GameState != GameState.CheckingContinue)
			{
				GameState = GameState.CheckingContinue;
				CrashHandling.Instance.ShouldGameEnd += HandleShouldGameEndCrash;
				
                CrashHandling.Instance.HandleCrash(context);
			}
		}

		/// <summary>
		/// Shortcut for ending the game as a successful finish.
		/// </summary>
		public void PlayEndGameAnimation()
		{
			PlayEndGameAnimation(GameResult.Finished);
		}

		public void PlayEndGameAnimation(GameResult result)
		{
			// IsGameStarted is cleared, but Update keeps adding time while the state is
			// EndGameAnimation.
			GameResult = result;
            GameState = GameState.EndGameAnimation;
			IsGameStarted = false;

            // Points are calculated only for a finished run. For a failure, the Score keeps
            // whatever it already held.
            if (result == GameResult.Finished)
            {
                Score.CalculatePoints();
            }

            EndGameAnimation.Play();
            OnEndGameAnimationStarted();
		}

		public void LevelFinished()
		{
			// The end story plays only for the first finish. A failure in a level with a story
			// element plays the failure dialog. Every other case goes straight to the end screen.
			if (StoryManager.Instance != null && StoryManager.Instance.HasEndStory && GameResult == GameResult.Finished && wasFinished == false)
			{
				ShowStory();
			}
			else if (StoryManager.Instance != null && FindObjectOfType(typeof(StoryLevelElement)) as StoryLevelElement != null && GameResult == GameResult.Failed)
			{
				StoryManager.Instance.DialogFinished += HandleDialogFinished;
				StoryManager.Instance.PlayLvlFailedAnimation();
			}
			else
			{
				ShowEndScreen();
			}
		}

		public void StartCrashHandlingProcess(CrashHandling.CrashContext crashContext)
		{
			StartCrashHandlingProcess(crashContext, 0f);
		}

		/// <summary>
		/// Crash contexts always go to CrashHandling. Other contexts go there only when a recording
		/// exists to rewind to; otherwise the game fails at once.
		/// </summary>
		public void StartCrashHandlingProcess(CrashHandling.CrashContext crashContext, float crashHandlingDelay)
		{
			if (GameState != GameState.CheckingContinue)
			{
				GameState = GameState.CheckingContinue;

				if (crashContext == CrashHandling.CrashContext.CruelCrash ||
					crashContext == CrashHandling.CrashContext.RegularCrash ||
					(GameStateRecorder.Instance != null && GameStateRecorder.Instance.RecordingEnabled && GameStateRecorder.Instance.HasRecording))
				{
					CrashHandling.Instance.ShouldGameEnd += HandleShouldGameEnd;
					CrashHandling.Instance.HandleCrash(crashContext, crashHandlingDelay);
				}
				else
				{
					Instance.PlayEndGameAnimation(GameResult.Failed);
				}
			}
		}

		/// <summary>
		/// The handler removes itself after one result. A cancel leaves the state unchanged.
		/// </summary>
		private void HandleShouldGameEnd(CrashHandling.CrashHandlingResult result)
		{
			CrashHandling.Instance.ShouldGameEnd -= HandleShouldGameEnd;

			if (result == CrashHandling.CrashHandlingResult.CrashHandlingCanceled)
			{
				return;
			}

			if (result == CrashHandling.CrashHandlingResult.CrashHandlingFailed)
			{
				Instance.PlayEndGameAnimation(GameResult.Failed);
			}
			else
			{
				GameState = GameState.Playing;
			}
		}

		private void ShowStory()
		{
            // Subscribes before playing the dialog, so a dialog that finishes at once still
            // reaches the end screen.
            StoryManager.Instance.DialogFinished += HandleDialogFinished;
            StoryManager.Instance.PlayDialog(StoryManager.DialogType.End);
		}

		private void HandleDialogFinished()
		{
			StoryManager.Instance.DialogFinished -= HandleDialogFinished;
			ShowEndScreen();
		}

		/// <summary>
		/// Scores are saved only in single player. GameFinished is raised before the vehicle is
		/// destroyed, so listeners can still read it.
		/// </summary>
		private void ShowEndScreen()
		{
			if ((GameResult.Finished == GameResult) && wasFinished == false)
			{
				wasFinished = true;
			}

			if (GameSettings.Instance.levelSettings.GameplayType == GameplayType.SinglePlayer)
			{
				SaveLevelScore();
			}
            
			GameState = GameState.EndGameScreen;

			OnGameFinished();
			LevelDataManager.Instance.DestroyVehicle();
		}

		private void HandleFinishGame()
		{
			PlayEndGameAnimation();
		}

        private void HandleEndGameAnimationFinished()
		{
            LevelFinished();
		}

		/// <summary>
		/// Pauses or resumes gameplay and audio together.
		/// </summary>
		public void PauseLevel(bool pause)
		{
			PauseLevel(pause, pause);
		}

		/// <summary>
		/// Audio is paused only when an AudioManager exists. Gameplay is always paused or resumed.
		/// </summary>
		public void PauseLevel(bool pauseGameplay, bool pauseAudio)
		{
			if (AudioManager.Instance != null)
			{
				AudioManager.Instance.Pause = pauseAudio;
			}
			PauseGamePlay(pauseGameplay);
		}

		/// <summary>
		/// Uses the audio manager's immediate pause instead of setting its Pause flag, and always
		/// pauses gameplay.
		/// </summary>
		public void PauseLevelImmediate()
		{
			if (AudioManager.Instance != null)
			{
				AudioManager.Instance.PauseImmediate();
			}
			PauseGamePlay(true);
		}

		private void PauseGamePlay(bool pauseGameplay)
		{
			if (pauseGameplay)
			{
                // Ends any bullet time and restores its target scale first, so the scale saved
                // below is the real one and not a value from the middle of the ramp.
                if (bulletTimeActive)
				{
					StopCoroutine("UpauseBulletTimeRoutine");
					Time.timeScale = lastTimeScale;
                    bulletTimeActive = false;
				}
				// The current scale is saved only when not already paused, so pausing twice does
				// not overwrite the saved scale with 0.
				if (Time.timeScale != 0)
				{
					lastTimeScale = Time.timeScale;
					Time.timeScale = 0;
				}
			}
			else
			{
				Time.timeScale = lastTimeScale;
			}
		}

		/// <summary>
		/// Resumes gameplay without resuming audio, then eases the time scale from 0 back up to
		/// lastTimeScale over bulletTimeDuration real seconds.
		/// </summary>
		public void UnpauseBulletTime()
		{
			PauseLevel(false, false);
            bulletTimeActive = true;
            StartCoroutine("UpauseBulletTimeRoutine");
		}

		/// <summary>
		/// Progress is measured in real time because scaled time would stand still at a scale of 0.
		/// The loop stops early when PauseGamePlay clears bulletTimeActive.
		/// </summary>
		private IEnumerator UpauseBulletTimeRoutine()
		{
			float bulletTimeStart = Time.realtimeSinceStartup;
			float elapsed = 0;

            Time.timeScale = 0;

			while (elapsed < bulletTimeDuration && bulletTimeActive)
			{
                // Clamp01 keeps the scale between 0 and 1 during the ramp. The final assignment
                // after the loop sets lastTimeScale exactly.
                Time.timeScale = Mathf.Clamp01(Equations.ChangeFloat(elapsed, 0.1f, lastTimeScale, bulletTimeDuration, Ease.EaseInCirc));
				yield return null;
				elapsed = Time.realtimeSinceStartup - bulletTimeStart;
			}

			Time.timeScale = lastTimeScale;
            bulletTimeActive = false;
		}

		/// <summary>
		/// Returns the next level in the current mode. After the last level, it returns the first
		/// level of the next mode and updates gameMode through the reference. It returns null when
		/// neither exists.
		/// </summary>
		public string GetNextLevelName(ref GameMode gameMode, int levelIndex)
		{
			string levelName = null;
			string[] levelNames = LevelDataManager.Instance.GetLevelList(GameSettings.Instance.levelSettings.GameMode, false);

			if (levelIndex + 1 < levelNames.Length)
			{
				levelName = levelNames[levelIndex + 1];
			}
			else
			{
				GameMode nextMode = Instance.GetNextMode(GameSettings.Instance.levelSettings.GameMode);
				if (nextMode != (GameMode)(-1))
				{
					levelNames = LevelDataManager.Instance.GetLevelList(nextMode, false);
					if (levelNames != null && levelNames.Length > 0)
					{
						levelName = levelNames[0];
						gameMode = nextMode;
					}
				}
			}

			return levelName;
		}

		private void SaveLevelScore()
		{
			// Best values are only raised, never lowered. The best time is updated only on a
			// finish, and a TimeBest of 0 counts as no time recorded.
			LevelScoreData levelScore = CurrentModeScoreData[LevelIndex];

			if (Score.StarCount == 3)
			{
				levelScore.LevelState = LevelState.Gold;
			}
			// A best score of 0 is treated as never scored, so the first positive result sets
			// Score.isFirst.
			if (levelScore.ScoreBest == 0)
			{
				// first finish event
                Score.isFirst = true;
			}
			if (Score.finalScore > levelScore.ScoreBest)
			{
				levelScore.ScoreBest = Score.finalScore;
				Score.isHighscore = true;
			}
			if (Score.ScoredTime < levelScore.TimeBest || levelScore.TimeBest == 0)
			{
				if (GameResult == GameResult.Finished)
				{
					levelScore.TimeBest = Score.ScoredTime;
				}
			}
			if (levelScore.StarCount < Score.StarCount)
			{
				levelScore.StarCount = Score.StarCount;
			}

			UnlockNextLevelCheck();


			// The entry is written back before the whole list is saved for the current mode,
			// difficulty and vehicle.
			CurrentModeScoreData[LevelIndex] = levelScore;

			LevelScoreDataManager.Instance.SaveModeScores(CurrentModeScoreData, GameSettings.Instance.levelSettings.GameMode, GameSettings.Instance.levelSettings.GameDifficulty, GameSettings.Instance.levelSettings.VehicleType);

			// Only a finished run registers a leaderboard total.
			if (GameResult == GameResult.Finished)
			{
				RegisterModeScore();
			}
            
		}

		private void UnlockNextLevelCheck()
		{
			{
				// Inside the mode, the next level counts as unlocked when it is not Locked. On the
				// last level, the flag is set to true only when another mode follows, and it is
				// otherwise left unchanged.
				if (LevelIndex < CurrentModeScoreData.Count - 1)
				{
					NextUnlocked = CurrentModeScoreData[LevelIndex + 1].LevelState != LevelState.Locked;
				}
				else
				{
					if (GetNextMode(GameSettings.Instance.levelSettings.GameMode) != (GameMode)(-1))
					{
						NextUnlocked = true;
					}
				}
			}
		}

		/// <summary>
		/// Returns the mode after the given one in the configured order, or (GameMode)(-1) when the
		/// given mode is last. A mode missing from the order gives an index of -1, so the first
		/// configured mode is returned.
		/// </summary>
		public GameMode GetNextMode(GameMode mode)
		{
			int index = Array.FindIndex(GameConfigDataManager.Instance.Config.GameModeOrder, x => x == mode);

			if (index + 1 < GameConfigDataManager.Instance.Config.GameModeOrder.Length)
			{
				return GameConfigDataManager.Instance.Config.GameModeOrder[index + 1];
			}

			return (GameMode) (-1);
		}

		/// <summary>
		/// The leaderboard value is the sum of ScoreBest over the levels of every mode, for the
		/// current difficulty and vehicle.
		/// </summary>
		private void RegisterModeScore()
		{
			int points = 0;

			List<LevelScoreData> scoreData = new List<LevelScoreData>();

			foreach (GameMode gameMode in Enum.GetValues(typeof(GameMode)))
			{
				scoreData.AddRange(LevelScoreDataManager.Instance.LoadModeScores(gameMode, GameSettings.Instance.levelSettings.GameDifficulty, GameSettings.Instance.levelSettings.VehicleType));
			}

			for (int i = 0; i < scoreData.Count; i++)
			{
				points += scoreData[i].ScoreBest;
			}

			LeaderboardManager.Instance.RegisterScore(
				GameSettings.Instance.levelSettings.GameMode,
				GameSettings.Instance.levelSettings.GameDifficulty,
				GameSettings.Instance.levelSettings.VehicleType, 
				GameSettings.Instance.levelSettings.LevelName,
				points);
		}
		
		private void SetupVehicleSize()
		{
            // The vehicle's element root is moved to the origin with no rotation, so the bounds
            // are measured in an unrotated frame. The original placement is restored at the end.
            Transform levelElementRoot = GetLevelElementRoot(this.Vehicle.transform);

            Quaternion storedRotation = levelElementRoot.rotation;
            Vector3 storedPosition = levelElementRoot.position;
            levelElementRoot.transform.position = Vector3.zero;
            levelElementRoot.transform.rotation = Quaternion.identity;
            
            this.VehicleSize = new VehicleSize();
            
            this.VehicleSize.cabBounds = Util.CalculateObjectBounds(Vehicle.gameObject);

            //Utility to adjust small models to min
            this.VehicleSize.cabBounds = ClampBounds(this.VehicleSize.cabBounds, 1.5f);

            // The total starts as a copy of the cab bounds and grows to enclose each trailer's
            // bounds.
            this.VehicleSize.totalBounds = new Bounds(this.VehicleSize.cabBounds.center, this.VehicleSize.cabBounds.size);

            if (this.Trailers != null)
            {
                this.VehicleSize.trailersBounds = new Bounds[Trailers.Length];
                for(int i = 0; i < Trailers.Length; i++)
                {
                    this.VehicleSize.trailersBounds[i] = Util.CalculateObjectBounds(Trailers[i].gameObject);

                    //Utility to adjust small models to min
                    this.VehicleSize.trailersBounds[i] = ClampBounds(this.VehicleSize.trailersBounds[i], 1.5f);

                    this.VehicleSize.totalBounds.Encapsulate(this.VehicleSize.trailersBounds[i]);
                }
            }
            
            levelElementRoot.transform.position = storedPosition;
            levelElementRoot.transform.rotation = storedRotation;
		}
        
        /// <summary>
        /// Raises each axis that is below the minimum and keeps the center. Example: a size of (1,
        /// 2, 4) with a minimum of 1.5 becomes (1.5, 2, 4).
        /// </summary>
        private Bounds ClampBounds(Bounds bounds, float minSize)
        {
            Vector3 size = bounds.size;

            if (size.x < minSize)
            {
                size.x = minSize;
            }
            if (size.y < minSize)
            {
                size.y = minSize;
            }
            if (size.z < minSize)
            {
                size.z = minSize;
            }

            bounds.size = size;

            return bounds;
        }

		/// <summary>
		/// Walks up the parents and returns the nearest one that has a LevelElement. It returns
		/// null when it reaches the top without finding one.
		/// </summary>
		private Transform GetLevelElementRoot(Transform child)
		{
			if (child.parent == null)
			{
				return null;
			}

			LevelElement element = child.parent.gameObject.GetComponent<LevelElement>();

			if (element != null)
			{
				return child.parent;
			}

			return GetLevelElementRoot(child.parent);
		}

        public event Action LevelDataReloaded;

        /// <summary>
        /// Each On* method below raises its event only when it has subscribers.
        /// </summary>
        private void OnLevelDataReloaded()
        {
            if (LevelDataReloaded != null)
            {
                LevelDataReloaded();
            }
        }

		public event Action LevelLoaded;

		private void OnLevelLoaded()
		{
			// The flag is set before the event, so listeners see IsLevelLoaded as true.
			IsLevelLoaded = true;

			if (LevelLoaded != null)
			{
				LevelLoaded();
			}
		}

		public event Action VehicleLoaded;

		private void OnVehicleLoaded()
		{

			Vehicle = FindObjectOfType(typeof(Vehicle)) as Vehicle;

            // Upgrades are loaded first, and then the drivetrain's Start coroutine is restarted so
            // it reads the upgraded settings.
            Garage.GarageUpgrades.LoadUpgradedUnityCarSettings(Settings.GameSettings.Instance.levelSettings.VehicleType);

			if (Vehicle.vehicleType == UnityVehicleType.CAR)
			{
				Vehicle.GetComponent<Drivetrain>().StartCoroutine("Start");
			}
			else if (Vehicle.vehicleType == UnityVehicleType.BIKE)
			{
				Vehicle.GetComponent<BikeDrivetrain>().StartCoroutine("Start");
			}
			
			Vehicle.VehicleCollision += HandleVehicleCollision;

            // Trailers is null rather than empty when there are none. Otherwise it is sorted by
            // index, and Trailer is the first one.
            Trailers = FindObjectsOfType(typeof(Trailer)) as Trailer[];
            if (Trailers.Length == 0)
            {
                Trailers = null;
                this.Trailer = null;
            }
            else
            {
                Trailers = Trailers.OrderBy(x => x.index).ToArray();
                this.Trailer = Trailers[0];
            }

			// Must run after the trailers are collected, because their bounds are included in the
			// total size.
			SetupVehicleSize();

			if (VehicleLoaded != null)
			{
				VehicleLoaded();
			}
		}

		public event Action LevelPreload;

		private void OnLevelPreload()
		{
			if (LevelPreload != null)
			{
				LevelPreload();
			}
		}

        public event Action GameRestart;

        private void OnGameRestart()
        {
            if (GameRestart != null)
            {
                GameRestart();
            }
        }

		public event Action GameStarted;

		private void OnGameStarted()
		{
			if (GameStarted != null)
			{
				GameStarted();
			}
		}

		public event Action EndGameAnimationStarted;

		private void OnEndGameAnimationStarted()
		{
			if (EndGameAnimationStarted != null)
			{
				EndGameAnimationStarted();
			}
		}

		public event Action GameFinished;

		private void OnGameFinished()
		{
			if (GameFinished != null)
			{
				GameFinished();
			}
		}

		public event Action<GameState> GameStateChanged;

		private void OnGameStateChanged(GameState gameState)
		{
			if (GameStateChanged != null)
			{
				GameStateChanged(gameState);
			}
		}

		public event Action<float> TimePenaltyApplied;

		private void OnTimePenaltyApplied(float penalty)
		{
			if (TimePenaltyApplied != null)
			{
				TimePenaltyApplied(penalty);
			}
		}

		/// <summary>
		/// Static so listeners can subscribe before any instance exists. It fires whenever Awake or
		/// the Instance getter initializes the instance.
		/// </summary>
		public static event Action InstanceInit;

		private static void OnInstanceInit()
		{
			if (InstanceInit != null)
			{
				InstanceInit();
			}
		}

        public event Action TimeUp;

        private void OnTimeUp()
        {
            // The log message is written only when TimeUp has subscribers.
            if (TimeUp != null)
            {
                Debug.Log("Time is UP! Calling TimeUp Event!");
                TimeUp();
            }
        }

	}
}
