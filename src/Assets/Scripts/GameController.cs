/*
 * Runs one level scene: it reads level tuning, assigns colors to stations, spawns colored vehicles
 * at a steady gap, and turns each vehicle's arrival at a station into score, lives and end-of-game
 * results. Awake applies remote settings, fills shared AppState and the static color tables, and
 * subscribes to EventBus, and OnDestroy removes those subscriptions. Start launches the start
 * sequence and a difficulty coroutine that shrinks the gap over time, while Update adds up play
 * time. Pause, resume, slow-down, restart, quit and the paid continue arrive as EventBus events
 * that start or stop the spawner coroutine, and _passedTimeAfterLastPackageCreated carries the
 * part of the gap already waited.
 */
using UnityEngine.Analytics;
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Assets;
using Assets.Scripts.Editor.Helpers;
using Assets.Scripts.Entities;
using Assets.Scripts.Helpers;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts
{
    /// <summary>
    /// Expects one instance per scene; the public level settings below come from the inspector and
    /// may be replaced by remote settings in Awake.
    /// </summary>
    public class GameController : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake; a later instance destroys itself while this one is alive.
        /// </summary>
        public static GameController Instance { get; private set; }

        
        /// <summary>
        /// Key passed to RemoteConfigHelper to look up this level's overrides.
        /// </summary>
        public string RemoteSettingsKey;
        public bool IsVehiclesComeInRandomOrder = true;
        public bool IsStationsInRandomOrder = true;
        public bool IsTutorialScene;
        public bool IsEndlessGame;
        /// <summary>
        /// Becomes the last loaded level order only in endless games; classic levels take it from
        /// AppState.LoadedScene.
        /// </summary>
        public int LevelOrder;
        /// <summary>
        /// Truncated to int and used as the star count when an endless game ends.
        /// </summary>
        public float EndlessGameScoreMultiplier = 1f;
        /// <summary>
        /// Lives; each wrong delivery takes one, and the game ends at zero or below.
        /// </summary>
        public int HealthCount = 3;
        public int Duration = 120;
        public float VehicleSpeed = 1.5f;
        public float SpaceBetweenVehicles = 5f;
        public float MinSpaceBetweenVehicles = 3f;
        /// <summary>
        /// Seconds of scaled time between each shrink of SpaceBetweenVehicles.
        /// </summary>
        public int DecreaseSpaceBetweenVehiclesOnEveryXSeconds = 30;
        public float DecreaseVehicleSpaceAmount = 1f;

        /// <summary>
        /// Seconds between spawns, kept equal to SpaceBetweenVehicles / VehicleSpeed; the default 1
        /// is replaced in Awake.
        /// </summary>
        private float _nextPackageWaitTime = 1f;
        /// <summary>
        /// Spawn point for every vehicle; the rotation comes from this object's transform.
        /// </summary>
        private readonly Vector3 _startingPosition = Vector3.zero;
        /// <summary>
        /// Static, so the shuffled copy survives scene reloads and the next level's shuffle starts
        /// from the order left here.
        /// </summary>
        private static Material[] _vehicleAndStationMaterials;
        /// <summary>
        /// Length of the color sequence; vehicle colors repeat after this many spawns.
        /// </summary>
        private const int MaterialSequenceCount = 160;
        private static readonly List<int> MaterialSequenceOfIncomingVehicles = new List<int>();
        
        /// <summary>
        /// Play time since the last spawn; lets a resume wait only the rest of the interrupted gap.
        /// </summary>
        private float _passedTimeAfterLastPackageCreated;
        /// <summary>
        /// Planned vehicle total for classic levels; stays 0 in endless games.
        /// </summary>
        private int _incomingPackageCountOnStart;

        private Coroutine _vehicleCreatorCoroutine;
        private Coroutine _slowMotionCoroutine;

        private VehicleEntryItem[] _vehicleEntryItems;
        private VehicleBase _currentVehicleComponent;
        private StationItem[] _stationItems;
        private Coroutine _resumeGameCoroutine;
        private Coroutine _difficultyChangerCoroutine;
        private WaitForSeconds _waitForSlowDown;

        /// <summary>
        /// Run of consecutive right deliveries; any wrong one resets it.
        /// </summary>
        private int _packageComboCount;

        private void Awake()
        {
            // A second controller removes its whole object at once and returns before touching
            // shared state or subscribing.
            if (Instance != null)
            {
                DestroyImmediate(this.gameObject);
                return;
            }

            Instance = this;

            if (IsEndlessGame)
            {
                AppState.LastLoadedLevelOrder = LevelOrder;
            }
            else
            {
                // AppState.LoadedScene must hold a number; anything int.Parse rejects, null
                // included, falls back to level 1.
                int levelOrder;
                try
                {
                    levelOrder = int.Parse(AppState.LoadedScene);
                }
                catch 
                {
                    levelOrder = 1;
                }
                
                AppState.LastLoadedLevelOrder = levelOrder;
            }
            
            // Must run before the wait time and incoming count below, which read the fields it
            // overwrites.
            SetupRemoteSettings();

            // Example: 5 units at speed 1.5 gives about 3.33 seconds between vehicles.
            _nextPackageWaitTime = SpaceBetweenVehicles / VehicleSpeed;

            _stationItems = FindObjectsOfType<StationItem>();
            _vehicleEntryItems = FindObjectsOfType<VehicleEntryItem>();

            if (!IsEndlessGame)
            {
                // Classic levels fix their vehicle total up front from the same spacing settings
                // the difficulty coroutine later applies.
                _incomingPackageCountOnStart = Calculator.CalculateIncomingVehicleCount(
                    Duration,
                    VehicleSpeed,
                    SpaceBetweenVehicles,
                    MinSpaceBetweenVehicles,
                    DecreaseSpaceBetweenVehiclesOnEveryXSeconds,
                    DecreaseVehicleSpaceAmount);
            }
            
            AppState.IsEndlessGame = IsEndlessGame;
            AppState.CurrentLevelType = IsEndlessGame ? LevelType.Endless : LevelType.Classic;
            // StationCount must be set before SetStationMaterials and the sequence generator,
            // which both read it.
            AppState.StationCount = _stationItems.Length;

            AppState.ReachedPackageCount = 0f;
            AppState.ReachedRightPackageCount = 0f;
            AppState.CreatedPackageCount = 0;
            AppState.IsGameSlowDown = false;

            AppState.IsTutorialScene = IsTutorialScene;
            AppState.TotalIncomingPackageCount = _incomingPackageCountOnStart;
            // Endless games keep both totals at 0; their spawner loop does not depend on the
            // count.
            AppState.TotalPackageCount = IsEndlessGame ? 0 : _incomingPackageCountOnStart;

            // Array.Clone makes a shallow copy, so shuffling reorders this array and not
            // GameConfig's; being static, it is made once per app run.
            if (_vehicleAndStationMaterials == null)
            {
                _vehicleAndStationMaterials = GameConfig.Instance.VehicleAndStationMaterials.Clone() as Material[];
            }

            // WaitForSeconds counts scaled time and slow-down runs at SlowDownMultiplier, so
            // scaling by it gives the configured length in real time: length 5 with multiplier 0.5
            // waits 2.5 scaled seconds, which take 5 real seconds.
            _waitForSlowDown = new WaitForSeconds(GameConfig.Instance.GameSlowDownLengthInSeconds * GameConfig.Instance.SlowDownMultiplier);

            SetStationMaterials(IsStationsInRandomOrder);
            GenerateMaterialSequenceOfIncomingVehicles(MaterialSequenceCount, IsVehiclesComeInRandomOrder);

            // EventBus is reached through its type, so these handlers stay registered after this
            // object is gone unless OnDestroy removes them.
            EventBus.OnBeforeVehicleReachedToOutputPoint += HandleOnBeforeVehicleReachedToOutputPoint;
            EventBus.OnGameEnd += HandleOnGameEnd;
            EventBus.OnGameQuit += HandleOnGameQuit;
            EventBus.OnGamePaused += HandleOnGamePaused;
            EventBus.OnBeforeGameResume += HandleOnBeforeGameResume;
            EventBus.OnBeforeGameRestart += HandleOnBeforeGameRestart;
            EventBus.OnSpeedToggled += HandleOnSpeedToggled;
            EventBus.OnGameSlowDownRequested += HandleOnGameSlowDownRequested;
            EventBus.OnRewardAdClosed += HandleOnRewardAdClosed;
        }

        private void Start()
        {
            // Prepares 20 pooled vehicles before spawning starts.
            ObjectPool.Instance.FillPool(20);

            // Reset here rather than in Awake; Update adds to them only while IsGamePlaying.
            AppState.SpeedUpTime = 0f;
            AppState.TotalGameTime = 0f;
            AppState.IsGameOverOfferUsed = false;

            StartCoroutine(StartGameCoroutine());
            // Starts at once, alongside the countdown, so the first shrink comes one period after
            // Start and not after play begins.
            StartDifficultyChanger();

            EventBus.GameLoaded();
        }

        private void StartDifficultyChanger()
        {
            // Stops any earlier run so only one coroutine shrinks the gap.
            if (_difficultyChangerCoroutine != null)
            {
                StopCoroutine(_difficultyChangerCoroutine);
                _difficultyChangerCoroutine = null;
            }

            _difficultyChangerCoroutine = StartCoroutine(DifficultyChangerCoroutine());
        }

        private IEnumerator DifficultyChangerCoroutine()
        {
            while (true)
            {
                // Scaled time: it halts while a pause holds timeScale at 0 and runs faster during
                // speed-up.
                yield return new WaitForSeconds(DecreaseSpaceBetweenVehiclesOnEveryXSeconds);

                // Example: space 5, step 1, minimum 3 gives 4 after the first period, 3 after the
                // second, then stays 3; at speed 1.5 the wait drops from 3.33 to 2.67 to 2
                // seconds.
                SpaceBetweenVehicles -= DecreaseVehicleSpaceAmount;
                SpaceBetweenVehicles = Mathf.Max(SpaceBetweenVehicles, MinSpaceBetweenVehicles);
                // The spawner reads this field on every pass, so the new gap applies from the next
                // vehicle.
                _nextPackageWaitTime = SpaceBetweenVehicles / VehicleSpeed;
            }
        }

        private void Update()
        {
            if (AppState.IsGamePlaying)
            {
                // Time.deltaTime is scaled, so speed-up and slow-down change how fast these totals
                // grow.
                float deltaTime = Time.deltaTime;

                _passedTimeAfterLastPackageCreated += deltaTime;

                if (AppState.IsSpeedUp)
                {
                    // Speed-up time and total game time both feed CalculateLevelScore.
                    AppState.SpeedUpTime += deltaTime;
                }

                AppState.TotalGameTime += deltaTime;
                // Escape pauses only while playing.
                if (Input.GetKeyUp(KeyCode.Escape))
                {
                    UiManager.Instance.PauseGame();
                    UiManager.Instance.PlayUiClickEffect();
                }
            }
        }

        private void OnDestroy()
        {
            // timeScale is global and may still be 0 or a speed multiplier here, so it is reset
            // for the next scene.
            Time.timeScale = 1f;

            if (_vehicleCreatorCoroutine != null)
            {
                StopCoroutine(_vehicleCreatorCoroutine);
                _vehicleCreatorCoroutine = null;
            }

            if (_difficultyChangerCoroutine != null)
            {
                StopCoroutine(_difficultyChangerCoroutine);
                _difficultyChangerCoroutine = null;
            }

            EventBus.OnBeforeVehicleReachedToOutputPoint -= HandleOnBeforeVehicleReachedToOutputPoint;
            EventBus.OnGameEnd -= HandleOnGameEnd;
            EventBus.OnGameQuit -= HandleOnGameQuit;
            EventBus.OnGamePaused -= HandleOnGamePaused;
            EventBus.OnBeforeGameResume -= HandleOnBeforeGameResume;
            EventBus.OnBeforeGameRestart -= HandleOnBeforeGameRestart;
            EventBus.OnSpeedToggled -= HandleOnSpeedToggled;
            EventBus.OnGameSlowDownRequested -= HandleOnGameSlowDownRequested;
            EventBus.OnRewardAdClosed -= HandleOnRewardAdClosed;
        }

        private void SetupRemoteSettings()
        {
            // The inspector values go in as the defaults argument, and whatever the helper returns
            // replaces every tuned field below.
            LevelRemoteConfig localDefaults = new LevelRemoteConfig
            {
                Duration = Duration,
                VehicleSpeed = VehicleSpeed,
                SpaceBetweenVehicles = SpaceBetweenVehicles,
                MinSpaceBetweenVehicles = MinSpaceBetweenVehicles,
                DecreaseSpaceBetweenVehiclesOnEveryXSeconds = DecreaseSpaceBetweenVehiclesOnEveryXSeconds,
                DecreaseVehicleSpaceAmount = DecreaseVehicleSpaceAmount
            };

            LevelRemoteConfig levelRemoteConfig = RemoteConfigHelper.Instance.GetLevelRemoteConfig(RemoteSettingsKey,localDefaults);

            Duration = levelRemoteConfig.Duration;
            VehicleSpeed = levelRemoteConfig.VehicleSpeed;
            SpaceBetweenVehicles = levelRemoteConfig.SpaceBetweenVehicles;
            MinSpaceBetweenVehicles = levelRemoteConfig.MinSpaceBetweenVehicles;
            DecreaseSpaceBetweenVehiclesOnEveryXSeconds = levelRemoteConfig.DecreaseSpaceBetweenVehiclesOnEveryXSeconds;
            DecreaseVehicleSpaceAmount = levelRemoteConfig.DecreaseVehicleSpaceAmount;
        }
        private IEnumerator StartGameCoroutine()
        {
            // Clears any timeScale left from an earlier pause or speed-up.
            Time.timeScale = 1f;

            yield return UiManager.Instance.HideLoader();
            UiManager.Instance.ShowMenu(MenuPage.IN_GAME, true);

            // Endless games skip the countdown.
            if (!IsEndlessGame)
            {
                yield return StartCoroutine(UiManager.Instance.StartCounterCoroutine());
            }

            // Set only after the countdown, so Update counts no time during it.
            AppState.IsGamePlaying = true;
            _vehicleCreatorCoroutine = StartCoroutine(VehicleCreatorCoroutine());
            EventBus.GameStarted();
        }

        private IEnumerator ResumeGameCoroutine()
        {
            // The countdown runs at normal speed; the speed-up multiplier is applied afterwards if
            // IsSpeedUp is set then.
            Time.timeScale = 1f;
            UiManager.Instance.ShowMenu(MenuPage.IN_GAME, true);
            yield return StartCoroutine(UiManager.Instance.StartCounterCoroutine());

            AppState.IsGamePlaying = true;
            Time.timeScale = AppState.IsSpeedUp ? GameConfig.Instance.SpeedUpMultiplier : 1f;
            EventBus.GameResumed();

            // Example: a 3.33 s gap with 2 s already waited before the pause gives 1.33 s before
            // the next vehicle; Max clamps to 0 when the passed time exceeds the gap.
            yield return new WaitForSeconds(Mathf.Max(0f, _nextPackageWaitTime - _passedTimeAfterLastPackageCreated));

            // Drops any spawner still held so two never run together.
            if (_vehicleCreatorCoroutine != null)
            {
                StopCoroutine(_vehicleCreatorCoroutine);
                _vehicleCreatorCoroutine = null;
            }

            _vehicleCreatorCoroutine = StartCoroutine(VehicleCreatorCoroutine());
            // Keeps this coroutine alive as long as the spawner it started.
            yield return _vehicleCreatorCoroutine;
        }

        private void SetStationMaterials(bool isRandom = true)
        {
            // Without materials there is nothing to assign, so stations keep their current look.
            if (_vehicleAndStationMaterials.Length <= 0)
            {
                return;
            }

            if (isRandom)
            {
                // Swaps position i modulo StationCount with a random slot, three passes over the
                // stations. The int Range excludes its upper bound, so the random slot runs from 0
                // to StationCount - 1.
                for (int i = 0; i < AppState.StationCount * 3; i++)
                {
                    int randomIndex = UnityEngine.Random.Range(0, AppState.StationCount);

                    int firstElementIndex = i % AppState.StationCount;
                    Material temp = _vehicleAndStationMaterials[firstElementIndex];
                    _vehicleAndStationMaterials[firstElementIndex] = _vehicleAndStationMaterials[randomIndex];
                    _vehicleAndStationMaterials[randomIndex] = temp;
                }
            }

            // Stations take the first StationCount materials in FindObjectsOfType order; the
            // shuffle touches only those slots and vehicle indices stay below StationCount, so
            // every vehicle color belongs to some station.
            for (int i = 0, count = AppState.StationCount; i < count; i++)
            {
                 _stationItems[i].MaterialName = _vehicleAndStationMaterials[i].name;
                 // The colored renderer is the first child of each station.
                 _stationItems[i].gameObject.GetComponent<Transform>().GetChild(0).GetComponent<Renderer>().material = _vehicleAndStationMaterials[i];
            }
        }

        /// <summary>
        /// Fills the static list with station indices from 0 to StationCount - 1, one per vehicle.
        /// </summary>
        private static void GenerateMaterialSequenceOfIncomingVehicles(int incomingVehicleCount, bool isRandom)
        {
            MaterialSequenceOfIncomingVehicles.Clear();
            
            if (isRandom)
            {
                // Example: 160 vehicles and 3 stations give 54 rounds, 162 slots, and the early
                // return stops at 160.
                int wholeStationSequenceCount = Mathf.CeilToInt((float)incomingVehicleCount / AppState.StationCount);
                int sequenceCount = 0;
                int previousItemIndex = 0;
                for (int j = 0; j < wholeStationSequenceCount; j++)
                {
                    // Each round takes StationCount indices from Utilities.RandomRange and adds
                    // them in order.
                    int[] randItem = Utilities.RandomRange(0, AppState.StationCount);

                    for (int i = 0; i < AppState.StationCount; i++)
                    {
                        // A round whose first color equals the last color of the previous round is
                        // dropped and retried, so the same color never comes twice in a row across
                        // rounds; a single station has no other color to start with.
                        if (j > 0 && i == 0 && previousItemIndex == randItem[0] && AppState.StationCount > 1)
                        {
                            j--;
                            break;
                        }
                        previousItemIndex = randItem[i];
                        MaterialSequenceOfIncomingVehicles.Add(previousItemIndex);

                        sequenceCount++;

                        // Stops mid-round once the requested count is reached.
                        if (sequenceCount >= incomingVehicleCount)
                        {
                            return;
                        }
                    }
                }
            }
            else
            {
                // Fixed order cycles through stations: with 3 stations, 0, 1, 2, 0, 1, 2 and so
                // on.
                for (int i = 0; i < incomingVehicleCount; i++)
                {
                    MaterialSequenceOfIncomingVehicles.Add(i % AppState.StationCount);
                }
            }
        }

        private IEnumerator VehicleCreatorCoroutine()
        {
            // Classic levels stop once the remaining incoming count reaches 0; endless games never
            // leave the loop on their own.
            while (AppState.TotalIncomingPackageCount > 0 || IsEndlessGame)
            {
                CreateVehicle();
                // Counted down after each spawn; the end check compares it with 0.
                AppState.TotalIncomingPackageCount--;
                
                // Re-read on each pass, so a gap shortened by the difficulty coroutine applies to
                // the next wait.
                yield return new WaitForSeconds(_nextPackageWaitTime);
            }
        }

        private void CreateVehicle()
        {
            // Every vehicle starts at the world origin with this object's rotation and enters at
            // the first VehicleEntryItem found.
            _currentVehicleComponent = ObjectPool.Instance.GetObject(_startingPosition, gameObject.transform.rotation).GetComponent<VehicleBase>();

            _currentVehicleComponent.VehicleEntryItem = _vehicleEntryItems[0];
            _currentVehicleComponent.Speed = VehicleSpeed;
            _currentVehicleComponent.StartMotion(null);

            // Wraps at MaterialSequenceCount: the 161st vehicle, created with count 160, reuses
            // the first entry.
            int vehicleMaterialIndex = MaterialSequenceOfIncomingVehicles[AppState.CreatedPackageCount % MaterialSequenceCount];
            Material vehicleMaterial = _vehicleAndStationMaterials[vehicleMaterialIndex];

            _currentVehicleComponent.MaterialName = vehicleMaterial.name;

            _currentVehicleComponent.gameObject.GetComponent<Transform>().GetChild(0).GetComponent<Renderer>().material = vehicleMaterial;

            // Restarts the gap clock used by ResumeGameCoroutine.
            _passedTimeAfterLastPackageCreated = 0f;
            // Increased after the color lookup, so the first vehicle reads entry 0; the end check
            // compares this with ReachedPackageCount.
            AppState.CreatedPackageCount++;
        }

        private IEnumerator GameSlowDownCoroutine()
        {
            // When Calculator refuses, the coroutine waits one frame and ends without charging
            // coins.
            if (!Calculator.CanGameSlowDown())
            {
                yield return null;
            }
            else
            {
                int spentCoinCount = GameConfig.Instance.RequiredCoinCountForGameSlowDownEffect;

                AppState.IsGameSlowDown = true;
                
                Time.timeScale = GameConfig.Instance.SlowDownMultiplier;

                // Coins are taken and saved before the effect runs, so the charge stands even if a
                // later request stops this coroutine during its wait.
                AppState.GameData.CoinCount -= spentCoinCount;

                EventBus.GameSlowDownStarted();
                EventBus.CoinCountChanged();
                AnalyticsEvent.ItemSpent(AcquisitionType.Soft, "power_ups", spentCoinCount, "coin", null, null, null, null);
                GameDataManager.Instance.Save();

                yield return _waitForSlowDown;

                // Sets timeScale to 1 when the wait ends, whatever speed state was active before.
                Time.timeScale = 1f;
                AppState.IsGameSlowDown = false;

                EventBus.GameSlowDownCompleted();
            }
        }

        public void ResumeGameAfterTheGameOverPricePaid()
        {
            if (!IsEndlessGame)
            {
                // Vehicles still on screen will arrive on their own, so they are left out of the
                // new count.
                int activeVehicleCount = ObjectPool.Instance.GetActiveObjectCount();

                // Wrong deliveries are spawned again: total 40, right 25, on screen 3 gives 12
                // more vehicles, enough for all 40 to reach the right station.
                int incomingPackageCount = AppState.TotalPackageCount - (int)AppState.ReachedRightPackageCount - activeVehicleCount;
                AppState.TotalIncomingPackageCount = incomingPackageCount;
            }

            AppState.IsGameOverOfferUsed = true;

            EventBus.ResumeGameAfterTheGameOverPricePaid();

            // One life left, so the next wrong delivery ends the game again.
            HealthCount = 1;

            UiManager.Instance.ResumeGame();
        }

        private void HandleOnGamePaused()
        {
            AppState.IsGamePlaying = false;

            if (AppState.IsSpeedUp)
            {
                // Speed-up is switched off through the event so every listener sees the change.
                EventBus.SpeedToggled(false);
            }

            // Set after the speed toggle, whose handler sets timeScale back to 1.
            Time.timeScale = 0f;

            // With no spawner running there is nothing to stop.
            if (_vehicleCreatorCoroutine == null)
            {
                return;
            }

            // ResumeGameCoroutine starts a new spawner later.
            StopCoroutine(_vehicleCreatorCoroutine);
            _vehicleCreatorCoroutine = null;
        }

        private void HandleOnBeforeGameResume()
        {
            // A second resume replaces a running one rather than running two countdowns.
            if (_resumeGameCoroutine != null)
            {
                StopCoroutine(_resumeGameCoroutine);
                _resumeGameCoroutine = null;
            }

            _resumeGameCoroutine = StartCoroutine(ResumeGameCoroutine());
        }

        private void HandleOnBeforeGameRestart()
        {
            AppState.IsGamePlaying = false;
            // Hides every pooled vehicle in play.
            ObjectPool.Instance.HideAll();

            if (_vehicleCreatorCoroutine == null)
            {
                return;
            }

            StopCoroutine(_vehicleCreatorCoroutine);
            _vehicleCreatorCoroutine = null;
        }

        private void HandleOnBeforeVehicleReachedToOutputPoint(VehicleBase vehicle, LevelItemBase levelItem, bool isMatched)
        {
            int gainedStarCount = 0;
            int gainedCoinCount = 0;
            int earnedScore = 0;

            // Arrivals at anything other than a station change no counters and end nothing.
            if (levelItem.Type != LevelItemType.Station)
            {
                return;
            }

            // Hidden as soon as it reaches a station.
            vehicle.gameObject.SetActive(false);

            // The counters are floats, so the accuracy ratio below divides in floating point.
            AppState.ReachedPackageCount++;
            if (isMatched)
            {
                AppState.ReachedRightPackageCount++;

                _packageComboCount++;

                if (Social.localUser.authenticated)
                {
                    // Reports the current streak after each right delivery; the callbacks ignore
                    // the result.
                    Social.ReportScore(_packageComboCount, GPGSIds.leaderboard_package_combo, (succeed) => {});

                    string achievementId = string.Empty;
                    // Achievements fire only when the streak equals exactly 10, 20, 40 or 60.
                    switch (_packageComboCount)
                    {
                        case 10:
                            achievementId = GPGSIds.achievement_junior_deliverer;
                            break;
                        case 20:
                            achievementId = GPGSIds.achievement_medior_deliverer;
                            break;
                        case 40:
                            achievementId = GPGSIds.achievement_senior_deliverer;
                            break;
                        case 60:
                            achievementId = GPGSIds.achievement_lead_deliverer;
                            break;
                    }

                    if (!string.IsNullOrEmpty(achievementId))
                    {
                        Social.ReportProgress(achievementId, 100, (succeed) => {});
                    }
                }
            }
            else
            {
                // A wrong delivery breaks the streak and costs one life.
                _packageComboCount = 0;
                HealthCount--;
            }

            // Endless games end only on running out of lives.
            if (HealthCount <= 0 && IsEndlessGame)
            {
                // Stars are the truncated multiplier, and accuracy is passed as a fixed 1.
                gainedStarCount = (int)EndlessGameScoreMultiplier;
                gainedCoinCount = Calculator.CalculateCoinCount((int)AppState.ReachedRightPackageCount, gainedStarCount);
                earnedScore = Calculator.CalculateLevelScore(AppState.StationCount, AppState.SpeedUpTime,AppState.TotalGameTime,
                    (int)AppState.ReachedRightPackageCount,1f, gainedStarCount);

                // When the new-chance offer applies the result is GameOver, otherwise Complete.
                if (Calculator.ShouldDisplayNewChanceOffer(AppState.IsRewardAdLoaded,AppState.GameData.CoinCount, IsEndlessGame, (int) AppState.ReachedPackageCount, 1))
                {
                    StartCoroutine(GameEndCoroutine(GameResultType.GameOver, gainedStarCount, gainedCoinCount, earnedScore));
                }
                else
                {
                    StartCoroutine(GameEndCoroutine(GameResultType.Complete, gainedStarCount, gainedCoinCount, earnedScore));
                }
            }
            else if (HealthCount <= 0 ||
                     ((int)AppState.ReachedPackageCount == AppState.CreatedPackageCount &&
                      AppState.TotalIncomingPackageCount == 0))
            {
                // Classic levels end on zero lives, or once every created vehicle has arrived with
                // none left to spawn.
                gainedStarCount =
                    Calculator.CalculateStarCount(AppState.TotalPackageCount, (int)AppState.ReachedRightPackageCount);
                gainedCoinCount = Calculator.CalculateCoinCount((int)AppState.ReachedRightPackageCount, gainedStarCount);
                // Accuracy is right over reached, e.g. 18 of 20 gives 0.9; reached is at least 1
                // here because it was just increased.
                earnedScore = Calculator.CalculateLevelScore(AppState.StationCount, AppState.SpeedUpTime,
                    AppState.TotalGameTime,
                    (int)AppState.ReachedRightPackageCount,
                    AppState.ReachedRightPackageCount /
                    AppState.ReachedPackageCount, gainedStarCount);

                // Zero stars count as GameOver, any stars as Complete.
                StartCoroutine(GameEndCoroutine(gainedStarCount <= 0
                    ? GameResultType.GameOver
                    : GameResultType.Complete, gainedStarCount, gainedCoinCount, earnedScore));
            }
        }

        private void HandleOnSpeedToggled(bool speedUp)
        {
            AppState.IsSpeedUp = speedUp;
            // timeScale follows the flag: the configured multiplier when on, 1 when off.
            Time.timeScale = speedUp ? GameConfig.Instance.SpeedUpMultiplier : 1f;
        }

        private void HandleOnGameEnd(GameResultType gameResultType, int starCount, int coinCount, int score)
        {
            AppState.IsGamePlaying = false;
            // The difficulty coroutine is stopped only on the path where a spawner handle is still
            // held.
            if (_vehicleCreatorCoroutine == null)
            {
                return;
            }

            StopCoroutine(_vehicleCreatorCoroutine);
            _vehicleCreatorCoroutine = null;

            if (_difficultyChangerCoroutine != null)
            {
                StopCoroutine(_difficultyChangerCoroutine);
                _difficultyChangerCoroutine = null;
            }
        }

        private void HandleOnGameQuit()
        {
            // LoadScene finishes on a later frame, so the clean-up below still runs in this scene.
            SceneManager.LoadScene(AppController.MainScene);
            ObjectPool.Instance.HideAll();

            if (_vehicleCreatorCoroutine == null)
            {
                return;
            }

            StopCoroutine(_vehicleCreatorCoroutine);
            _vehicleCreatorCoroutine = null;
        }

        private void HandleOnGameSlowDownRequested()
        {
            // A new request stops a running slow-down, whose restore steps then never run; the new
            // coroutine sets the state again and restores it after its own wait.
            if (_slowMotionCoroutine != null)
            {
                StopCoroutine(_slowMotionCoroutine);
                _slowMotionCoroutine = null;
            }
            _slowMotionCoroutine = StartCoroutine(GameSlowDownCoroutine());
        }

        private void HandleOnRewardAdClosed()
        {
            // Only a rewarded close grants the continue.
            if (AppState.IsRewardAdRewarded)
            {
                ResumeGameAfterTheGameOverPricePaid();
            }
        }

        private IEnumerator GameEndCoroutine(GameResultType gameResultType, int starCount, int coinCount, int score)
        {
            AppState.IsGamePlaying = false;
            // Scaled wait before the end event is raised.
            yield return new WaitForSeconds(1.8f);
            // Update adds nothing while not playing, so this lowers the passed gap and a paid
            // continue waits up to 1.8 s longer for the next vehicle.
            _passedTimeAfterLastPackageCreated -= 1.8f;
            EventBus.GameEnd(gameResultType, starCount, coinCount,score);

            // The top score is reported only for completed games with a signed-in player.
            if (gameResultType == GameResultType.Complete && Social.localUser.authenticated)
            {
                Social.ReportScore(score, GPGSIds.leaderboard_top_score, (succeed) => {});
                // The first-level achievement needs a classic level with order 1.
                if (AppState.LastLoadedLevelOrder == 1 && AppState.CurrentLevelType == LevelType.Classic)
                {
                    Social.ReportProgress(GPGSIds.achievement_finish_first_level, 100, (succeed) => {});                
                }
            }
        }
    }
}
