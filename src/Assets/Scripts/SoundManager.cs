/*
 * Plays the game's music and sound effects from one object that is kept across scene loads. The
 * first instance to wake becomes the shared one, and later copies destroy themselves. Start
 * creates one AudioSource per clip from GameConfig on this GameObject, then subscribes handlers to
 * EventBus game events and to scene loads, so the rest of the game triggers sounds by raising
 * events rather than by calling this class. MuteVolume sets every source either to zero or back to
 * its configured volume.
 */
using Assets.Scripts.Helpers;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts
{
    public class SoundManager : MonoBehaviour
    {
        /// <summary>
        /// Supplies every clip and its volume; it is read in Start and again on each MuteVolume
        /// call, so it must be assigned before Start runs.
        /// </summary>
        public GameConfig GameConfig;

        private AudioSource _uiButtonEffect;

        /// <summary>
        /// Both music sources loop; the scene-load handler stops whichever one does not belong to
        /// the loaded scene.
        /// </summary>
        private AudioSource _sourceLevelMusic;
        private AudioSource _sourceMenuMusic;

        private AudioSource _sourceRoadSwitchEffect;
        /// <summary>
        /// Loops while a level runs; pause and game end pause it rather than stop it, so UnPause
        /// continues from the same point.
        /// </summary>
        private AudioSource _sourceTruckDrivingEffect;
        private AudioSource _sourceReachRightStationEffect;
        private AudioSource _sourceReachWrongStationEffect;
        private AudioSource _sourceGameSlowDownStartedEffect;
        private AudioSource _sourceGameSlowDownCompletedEffect;
        private AudioSource _sourceGameCompleteEffect;
        private AudioSource _sourceGameOverEffect;

        /// <summary>
        /// Set by the first Awake and never cleared, so it keeps pointing at the surviving object
        /// for the whole session.
        /// </summary>
        private static SoundManager _instance = null;

        /// <summary>
        /// Returns null until some SoundManager has run Awake.
        /// </summary>
        public static SoundManager Instance()
        {
            return _instance;
        }

        /// <summary>
        /// Unmuting restores the GameConfig volume rather than any earlier value, so any volume set
        /// on a source by other means is replaced. Call this only after Start, because the sources
        /// are created there and are null before.
        /// </summary>
        public void MuteVolume(bool mute)
        {
            _uiButtonEffect.volume = mute ? 0 : GameConfig.UiButtonVolume;
            
            _sourceLevelMusic.volume = mute ? 0 : GameConfig.LevelMusicVolume;
            _sourceMenuMusic.volume = mute ? 0 : GameConfig.MenuMusicVolume;
            
            _sourceRoadSwitchEffect.volume = mute ? 0 : GameConfig.RoadSwitchEffectVolume;
            _sourceTruckDrivingEffect.volume = mute ? 0 : GameConfig.TruckDrivingEffectVolume;
            _sourceReachRightStationEffect.volume = mute ? 0 : GameConfig.ReachRightStationEffectVolume;
            _sourceReachWrongStationEffect.volume = mute ? 0 : GameConfig.ReachWrongStationEffectVolume;
            _sourceGameSlowDownStartedEffect.volume = mute ? 0 : GameConfig.GameSlowDownStartedEffectVolume;
            _sourceGameSlowDownCompletedEffect.volume = mute ? 0 : GameConfig.GameSlowDownCompletedEffectVolume;
            _sourceGameCompleteEffect.volume = mute ? 0 : GameConfig.GameCompletedEffectVolume;
            _sourceGameOverEffect.volume = mute ? 0 : GameConfig.GameOverEffectVolume;
        }

        /// <summary>
        /// Awake is called when the script instance is being loaded.
        /// </summary>
        void Awake()
        {
            // A second SoundManager, such as one placed in a later scene, removes itself at once.
            // Its Start never runs, and its OnDestroy removes only its own handlers, which were
            // never added, so the survivor keeps its subscriptions.
            if (_instance != null)
            {
                DestroyImmediate(gameObject);
                return;
            }

            _instance = this;
            // Keeps the object and its AudioSources alive across scene changes, so the music and
            // the event subscriptions survive them.
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Start is called on the frame when a script is enabled just before
        /// any of the Update methods is called the first time.
        /// </summary>
        private void Start()
        {
            // All sources are added to this one GameObject and share its lifetime; each has its
            // own clip, so several effects can play over each other.
            _uiButtonEffect = gameObject.AddComponent<AudioSource>();
            _uiButtonEffect.clip = GameConfig.UiButton;
            _uiButtonEffect.volume = GameConfig.UiButtonVolume;
            
            _sourceLevelMusic = gameObject.AddComponent<AudioSource>();
            _sourceLevelMusic.clip = GameConfig.LevelMusic;
            _sourceLevelMusic.volume = GameConfig.LevelMusicVolume;
            _sourceLevelMusic.loop = true;
            
            _sourceMenuMusic = gameObject.AddComponent<AudioSource>();
            _sourceMenuMusic.clip = GameConfig.MenuMusic;
            _sourceMenuMusic.volume = GameConfig.MenuMusicVolume;
            _sourceMenuMusic.loop = true;
            
            _sourceRoadSwitchEffect = gameObject.AddComponent<AudioSource>();
            _sourceRoadSwitchEffect.clip = GameConfig.RoadSwitchEffect;
            _sourceRoadSwitchEffect.volume = GameConfig.RoadSwitchEffectVolume;
            
            _sourceTruckDrivingEffect = gameObject.AddComponent<AudioSource>();
            _sourceTruckDrivingEffect.clip = GameConfig.TruckDrivingEffect;
            _sourceTruckDrivingEffect.loop = true;
            _sourceTruckDrivingEffect.volume = GameConfig.TruckDrivingEffectVolume;
            
            _sourceReachRightStationEffect = gameObject.AddComponent<AudioSource>();
            _sourceReachRightStationEffect.clip = GameConfig.ReachRightStationEffect;
            _sourceReachRightStationEffect.volume = GameConfig.ReachRightStationEffectVolume;

            _sourceReachWrongStationEffect = gameObject.AddComponent<AudioSource>();
            _sourceReachWrongStationEffect.clip = GameConfig.ReachWrongStationEffect;
            _sourceReachWrongStationEffect.volume = GameConfig.ReachWrongStationEffectVolume;

            _sourceGameSlowDownStartedEffect = gameObject.AddComponent<AudioSource>();
            _sourceGameSlowDownStartedEffect.clip = GameConfig.GameSlowDownStartedEffect;
            _sourceGameSlowDownStartedEffect.volume = GameConfig.GameSlowDownStartedEffectVolume;

            _sourceGameSlowDownCompletedEffect = gameObject.AddComponent<AudioSource>();
            _sourceGameSlowDownCompletedEffect.clip = GameConfig.GameSlowDownCompletedEffect;
            _sourceGameSlowDownCompletedEffect.volume = GameConfig.GameSlowDownCompletedEffectVolume;

            _sourceGameCompleteEffect = gameObject.AddComponent<AudioSource>();
            _sourceGameCompleteEffect.clip = GameConfig.GameCompletedEffect;
            _sourceGameCompleteEffect.volume = GameConfig.GameCompletedEffectVolume;

            _sourceGameOverEffect = gameObject.AddComponent<AudioSource>();
            _sourceGameOverEffect.clip = GameConfig.GameOverEffect;
            _sourceGameOverEffect.volume = GameConfig.GameOverEffectVolume;

            // sceneLoaded is only subscribed below, after the first scene has already loaded, so
            // the starting scene's menu music has to be started here by hand.
            if (SceneManager.GetActiveScene().name == AppController.MainScene)
            {
                _sourceMenuMusic.Play();
            }
            
            // These subscriptions are removed again in OnDestroy, so the static EventBus does not
            // keep calling into a destroyed object.
            EventBus.OnGameStarted += HandleOnGameStarted;
            EventBus.OnGamePaused += HandleOnGamePaused;
            EventBus.OnGameResumed += HandleOnGameResumed;
            EventBus.OnGameEnd += HandleOnGameEnd;
            
            EventBus.OnSwitchToggled += HandleOnSwitchToggled;
            EventBus.OnUiClicked += HandleOnUiClicked;

            EventBus.OnGameSlowDownStarted += HandleOnGameSlowDownStarted;
            EventBus.OnGameSlowDownCompleted += HandleOnGameSlowDownCompleted;

            EventBus.OnBeforeVehicleReachedToOutputPoint += HandleOnBeforeVehicleReachedToOutputPoint;
            
            // Showing a reward ad reuses the pause handler, so the truck loop is paused during the
            // ad and stays paused until a resume or game-start event.
            EventBus.OnShowRewardAd += HandleOnGamePaused;
            
            SceneManager.sceneLoaded += HandleOnSceneLoaded;
        }

        private void HandleOnGameStarted()
        {
            // Play restarts a source that is already playing, so these isPlaying checks stop
            // repeated start events from jumping the music back to the beginning. A paused truck
            // loop reports that it is not playing, so it is restarted from its start here.
            if (!_sourceLevelMusic.isPlaying)
            {
                _sourceLevelMusic.Play();
            }

            if (!_sourceTruckDrivingEffect.isPlaying)
            {
                _sourceTruckDrivingEffect.Play();
            }
        }

        private void HandleOnGamePaused()
        {
            _sourceTruckDrivingEffect.Pause();
        }
        
        private void HandleOnGameResumed()
        {
            _sourceTruckDrivingEffect.UnPause();
        }

        /// <summary>
        /// Any result other than Complete plays the game-over effect; the star, coin and score
        /// values are ignored.
        /// </summary>
        private void HandleOnGameEnd(GameResultType gameResultType, int starCount, int coinCount, int score)
        {
            _sourceTruckDrivingEffect.Pause();
            if (gameResultType == GameResultType.Complete)
            {
                if (_sourceGameCompleteEffect != null)
                {
                    _sourceGameCompleteEffect.Play();
                }
            }
            else
            {
                if (_sourceGameOverEffect != null)
                {
                    _sourceGameOverEffect.Play();
                }
            }
        }

        private void HandleOnSwitchToggled()
        {
            _sourceRoadSwitchEffect.Play();
        }

        private void HandleOnUiClicked()
        {
            _uiButtonEffect.Play();
        }

        private void HandleOnBeforeVehicleReachedToOutputPoint(VehicleBase vehicle, LevelItemBase levelItem,
            bool isMatched)
        {
            // Every output point raises this event, but only stations make a sound: with isMatched
            // true the right-station effect plays, otherwise the wrong-station one.
            if (levelItem.Type != LevelItemType.Station)
            {
                return;
            }

            if (isMatched)
            {
                _sourceReachRightStationEffect.Play();
            }
            else
            {
                _sourceReachWrongStationEffect.Play();
            }
        }
        
        private void HandleOnGameSlowDownStarted()
        {
            _sourceGameSlowDownStartedEffect.Play();
        }

        private void HandleOnGameSlowDownCompleted()
        {
            _sourceGameSlowDownCompletedEffect.Play();
        }


        /// <summary>
        /// This uses Stop rather than Pause, so the next Play of the level music or truck loop
        /// starts from the beginning. Level music is not started for other scenes; it waits for the
        /// game-started event.
        /// </summary>
        private void HandleOnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {
            if (AppController.MainScene == scene.name)
            {
                _sourceLevelMusic.Stop();
                _sourceTruckDrivingEffect.Stop();
                _sourceMenuMusic.Play();
            }
            else
            {
                _sourceMenuMusic.Stop();
            }
        }

        private void OnDestroy()
        {
            EventBus.OnGameStarted -= HandleOnGameStarted;
            EventBus.OnGamePaused -= HandleOnGamePaused;
            EventBus.OnGameResumed -= HandleOnGameResumed;
            EventBus.OnGameEnd -= HandleOnGameEnd;
            
            EventBus.OnSwitchToggled -= HandleOnSwitchToggled;
            EventBus.OnUiClicked -= HandleOnUiClicked;
            
            EventBus.OnGameSlowDownStarted -= HandleOnGameSlowDownStarted;
            EventBus.OnGameSlowDownCompleted -= HandleOnGameSlowDownCompleted;
            
            EventBus.OnShowRewardAd -= HandleOnGamePaused;
            EventBus.OnBeforeVehicleReachedToOutputPoint -= HandleOnBeforeVehicleReachedToOutputPoint;
        }
    }
}
