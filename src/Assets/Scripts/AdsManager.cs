/*
 * Runs the game's AdMob ads from a single object kept alive across scenes: a bottom banner,
 * interstitials, and a reward-based video ad. Static EventBus events and Unity scene loads drive
 * everything, and CanShowAd gates almost every step using the shared AppState fields. In the Main
 * scene, a once-a-second coroutine counts idle time until a touch resets it, and it shows an
 * interstitial when the configured threshold is crossed. Ad SDK callbacks send coroutine control,
 * Time.timeScale changes and volume changes through UnityMainThreadDispatcher, but they set plain
 * flags directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Entities;
using Assets.Scripts.Helpers;
using Fabric.Crashlytics;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;

namespace Assets.Scripts
{
    public class AdsManager : MonoBehaviour
    {
        /// <summary>
        /// The idle seconds counted at the previous tick. Comparing it with the current count makes
        /// the interstitial fire once, when the threshold is crossed, rather than on every tick
        /// after it.
        /// </summary>
        private float _previousPassedTimeInIdleMode;
        /// <summary>
        /// Seconds counted by StartCheckingIdleModeAd since the last touch; Update and
        /// StopCheckingIdleModeAd set it back to 0.
        /// </summary>
        private float _currentPassedTimeInIdleMode;
        /// <summary>
        /// The first instance to run Awake; any later instance destroys itself there.
        /// </summary>
        private static AdsManager _instance;
        private InterstitialAd _interstitial;
        /// <summary>
        /// The poll interval used while waiting for a shown interstitial to close, cached so each
        /// poll reuses one instance.
        /// </summary>
        private WaitForSeconds _interstitalStatusCheckTime = new WaitForSeconds(.2f);
        private RewardBasedVideoAd _rewardBasedVideoAd;
        private BannerView _banner;
        private bool _isIPad;
        /// <summary>
        /// Set when an interstitial is shown or opens, and cleared by its closed or failed-to-load
        /// callback; ShowInterstirialAdCoroutine loops until it clears.
        /// </summary>
        private bool _isInterstitialAdActive;
        /// <summary>
        /// Holds the running idle-check coroutine so it can be stopped; null means none is running.
        /// </summary>
        private Coroutine _checkIdleModeAdCoroutine;
        private readonly WaitForSeconds _waitOneSecond = new WaitForSeconds(1f);
        /// <summary>
        /// Unix seconds when the last interstitial closed; 0 until the first close, which disables
        /// frequency capping for the first ad.
        /// </summary>
        private long _lastInterstitialAdShownTime;

        public static AdsManager Instance()
        {
            return _instance;
        }

        /// <summary>
        /// Initialize the script
        /// </summary>
        private void Awake()
        {
            // Subscriptions are made before the duplicate check, so OnDestroy must remove each of
            // them.
            EventBus.OnGameLoaded += HandleOnGameLoaded;
            EventBus.OnShowRewardAd += HandleOnShowRewardAd;
            EventBus.OnMenuPageChanged += HandleOnMenuPageChanged;
            SceneManager.sceneLoaded += HandleOnSceneLoaded;
            if (_instance != null)
            {
                DestroyImmediate(gameObject);
                return;
            }

            _instance = this;
            DontDestroyOnLoad(gameObject);
        }

        private void Update()
        {
            // Any touch counts as activity, so the idle count starts over from zero.
            if (Input.touchCount > 0)
            {
                _previousPassedTimeInIdleMode = _currentPassedTimeInIdleMode = 0;
            }
        }

        /// <summary>
        /// Disable the ads, we are adding this feature as premium action.
        /// </summary>
        public void DisableAds()
        {
            if (_banner != null)
            {
                _banner.Hide();
            }

            EventBus.AdsDisabled();
            StopCheckingIdleModeAd();
        }

        public void EnableAds()
        {
            EventBus.AdsEnabled();
        }

        /// <summary>
        /// Show interstitial ad is its possible
        /// </summary>
        public IEnumerator ShowInterstirialAdCoroutine()
        {
            // Ends at once if ads are not allowed here or no interstitial has loaded, so callers
            // can always yield on this coroutine.
            if (!CanShowAd() || _interstitial == null || !_interstitial.IsLoaded())
            {
                yield return null;
                yield break;
            }

            long currentTime = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();
            // Example: an ad closed at 1000 and it is now 1100, so 100 seconds have passed; with
            // the default cap of 120 the next check skips the ad.
            long passedTimeAfterLastInterstitialAdShown = _lastInterstitialAdShownTime > 0
                ? currentTime - _lastInterstitialAdShownTime
                : 0;

            if (_lastInterstitialAdShownTime > 0 && passedTimeAfterLastInterstitialAdShown < AppState.InterstitialAdFrequencyCapping)
            {
                yield return null;
                yield break;
            }

            _interstitial.Show();
            _isInterstitialAdActive = true;

            // Holds the caller, such as the idle loop, until OnAdClosed or OnAdFailedToLoad clears
            // the flag, checking every 0.2 seconds.
            while (_isInterstitialAdActive)
            {
                yield return _interstitalStatusCheckTime;
            }

            yield return null;
        }

        private IEnumerator StartCheckingIdleModeAd()
        {
            while (true)
            {
                yield return _waitOneSecond;
                _currentPassedTimeInIdleMode++;

                // Example with a threshold of 30: a tick that moves the count from 29 to 30 shows
                // the ad once. After that the previous value is at least 30, so no more ads show
                // until a touch resets both counters.
                if (_previousPassedTimeInIdleMode < GameConfig.Instance.ShowInterstitialAdInMenuInXSecond &&
                    _currentPassedTimeInIdleMode >= GameConfig.Instance.ShowInterstitialAdInMenuInXSecond)
                {
                    // Waiting here means the idle count pauses while an interstitial is on screen.
                    yield return StartCoroutine(ShowInterstirialAdCoroutine());
                }

                _previousPassedTimeInIdleMode = _currentPassedTimeInIdleMode;
            }
        }

        private void StopCheckingIdleModeAd()
        {
            if (_checkIdleModeAdCoroutine == null)
            {
                return;
            }

            // Resetting the counters here means a later restart begins counting from zero.
            StopCoroutine(_checkIdleModeAdCoroutine);
            _checkIdleModeAdCoroutine = null;
            _previousPassedTimeInIdleMode = _currentPassedTimeInIdleMode = 0;
        }

        /// <summary>
        /// Will be request new banner ad if its possible
        /// </summary>
        private void InitializeBannerAd()
        {
            if (!CanShowAd())
            {
                return;
            }

            // Removes the handlers from the old banner first, so its late load or failure
            // callbacks cannot show the new banner or start another request.
            if (_banner != null)
            {
                _banner.OnAdLoaded -= HandleOnBannerAdLoaded;
                _banner.OnAdFailedToLoad -= HandleOnBannerAdFailedToLoad;
            }

            _banner = Ad.Instance.RequestBanner(
                _isIPad ? AdSize.IABBanner : AdSize.Banner,
                AdPosition.Bottom);

            _banner.OnAdLoaded += HandleOnBannerAdLoaded;
            _banner.OnAdFailedToLoad += HandleOnBannerAdFailedToLoad;
        }

        /// <summary>
        /// Check if the banner ad can show (e.g. removed)
        /// </summary>
        private bool CanShowBanner()
        {
            if (!CanShowAd())
                return false;

            // Only the game-over, pause and main menu pages may show the banner, and only after a
            // banner has been requested.
            switch (AppState.ActiveMenuPage)
            {
                case MenuPage.GAME_OVER:
                case MenuPage.GAME_PAUSE:
                case MenuPage.MAIN:
                    return _banner != null;
                default:
                    return false;
            }
        }

        private static bool CanShowAd()
        {
            string loadedScene = AppState.LoadedScene;
            // Main and DailyGift always qualify; other scenes qualify only past a level threshold
            // capped at 5. Example: a setting of 10 gives a threshold of 5, so level order 6
            // qualifies. The initial order of -1 never passes a non-negative threshold.
            bool sceneCanHaveAd = loadedScene == AppController.MainScene ||
                                  loadedScene == AppController.DailyGiftScene ||
                                  AppState.LastLoadedLevelOrder > Mathf.Min(GameConfig.Instance.DoNotShowAdForTheFirstXLevels,
                                      5);

            return !AppState.GameData.IsAdsDisabled && sceneCanHaveAd;
        }

        private void HandleOnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {
            // Stops any earlier idle loop first, so at most one runs after each scene load.
            StopCheckingIdleModeAd();

            if (!CanShowAd())
            {
                DisableAds();
                return;
            }

            EnableAds();
            InitializeBannerAd();

            // Only the Main scene gets the idle interstitial and a new interstitial request; other
            // allowed scenes get just the banner.
            if (scene.name != AppController.MainScene)
                return;

            if (scene.name == AppController.MainScene)
            {
                _checkIdleModeAdCoroutine = StartCoroutine(StartCheckingIdleModeAd());
            }

            ConfigureInterstitialAd();
        }

        private void ConfigureInterstitialAd()
        {
            // Each call requests a fresh interstitial and attaches new handlers to it.
            _interstitial = Ad.Instance.RequestInterstitial();

            _interstitial.OnAdOpening += (sender, args) =>
            {
                // Once an ad opens, the idle loop is stopped and sound is muted; the idle loop
                // only starts again on the next scene load.
                UnityMainThreadDispatcher.Instance().Enqueue(StopCheckingIdleModeAd);
                AnalyticsEvent.AdStart(false, AdvertisingNetwork.AdMob, "interstitial_ad");
                UnityMainThreadDispatcher.Instance().Enqueue(() => SoundManager.Instance().MuteVolume(true));
                _isInterstitialAdActive = true;
            };

            _interstitial.OnAdFailedToLoad += (sender, args) =>
            {
                _isInterstitialAdActive = false;
                UnityMainThreadDispatcher.Instance().Enqueue(StopCheckingIdleModeAd);
            };

            _interstitial.OnAdClosed += (sender, args) =>
            {
                AnalyticsEvent.AdComplete(false, AdvertisingNetwork.AdMob, "interstitial_ad");
                // Restores sound from the saved preference: a missing key defaults to 1 (on), and
                // 0 or below keeps it muted.
                UnityMainThreadDispatcher.Instance().Enqueue(() => SoundManager.Instance().MuteVolume(PlayerPrefs.GetInt("IsSoundEnabled", 1) <= 0));
                // Recording the close time here starts the frequency-capping window from when the
                // user left the ad.
                _lastInterstitialAdShownTime = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();
                _isInterstitialAdActive = false;
            };
        }

        private void HandleOnGameLoaded()
        {
            // Handle video ad events
            if (_rewardBasedVideoAd != null)
            {
                // Remove previous subscriptions.
                _rewardBasedVideoAd.OnAdLoaded -= HandleOnRewardAdLoaded;
                // Detaching handlers before replacing the ad prevents duplicate callbacks from an
                // earlier request.
                _rewardBasedVideoAd.OnAdFailedToLoad -= HandleOnRewardAdFailedToLoad;
                _rewardBasedVideoAd.OnAdRewarded -= HandleOnRewardAdRewarded;
                _rewardBasedVideoAd.OnAdClosed -= HandleOnRewardAdClosed;
                _rewardBasedVideoAd.OnAdStarted -= HandleOnRewardAdStarted;
            }

            // The reward ad is requested whatever CanShowAd returns; only the interstitial below
            // depends on it.
            AppState.IsRewardAdLoaded = false;
            _rewardBasedVideoAd = Ad.Instance.RequestRewardBasedVideoAd();
            _rewardBasedVideoAd.OnAdLoaded += HandleOnRewardAdLoaded;
            _rewardBasedVideoAd.OnAdFailedToLoad += HandleOnRewardAdFailedToLoad;
            _rewardBasedVideoAd.OnAdRewarded += HandleOnRewardAdRewarded;
            _rewardBasedVideoAd.OnAdClosed += HandleOnRewardAdClosed;
            _rewardBasedVideoAd.OnAdStarted += HandleOnRewardAdStarted;

            if (!CanShowAd())
                return;

            ConfigureInterstitialAd();
        }

        private void HandleOnRewardAdStarted(object sender, EventArgs e)
        {
            AnalyticsEvent.AdStart(true, AdvertisingNetwork.AdMob, "game_over", new Dictionary<string, object>()
            {
                {"level", AppState.LevelLabel}
            });
        }

        private void HandleOnShowRewardAd()
        {
            if (_rewardBasedVideoAd.IsLoaded())
            {
                // Clears the rewarded flag before showing, so a close without a reward is logged
                // as a skip; the game also pauses with timeScale 0 until the ad closes.
                AppState.IsRewardAdRewarded = false;
                Time.timeScale = 0;
                AppState.IsGamePlaying = false;
                _rewardBasedVideoAd.Show();
            }
        }

        private void HandleOnRewardAdRewarded(object obj, Reward reward)
        {
            AppState.IsRewardAdRewarded = true;
        }

        private void HandleOnRewardAdLoaded(object obj, EventArgs eventArgs)
        {
            // Clearing the rewarded flag lets a newly loaded ad start from a clean state.
            AppState.IsRewardAdLoaded = true;
            AppState.IsRewardAdRewarded = false;
            UnityMainThreadDispatcher.Instance().Enqueue(EventBus.RewardAdLoaded);
        }

        private void HandleOnRewardAdFailedToLoad(object obj, AdFailedToLoadEventArgs eventArgs)
        {
            UnityMainThreadDispatcher.Instance().Enqueue(EventBus.RewardAdFailedToLoad);
            Crashlytics.RecordCustomException("Reward Ad", "Failed to load", eventArgs.Message);
        }

        private void HandleOnRewardAdClosed(object obj, EventArgs eventArgs)
        {
            // Time.timeScale is restored through the dispatcher; the other state flags are set
            // directly.
            UnityMainThreadDispatcher.Instance().Enqueue(() => Time.timeScale = 1);
            AppState.IsGamePlaying = true;
            AppState.IsRewardAdLoaded = false;
            UnityMainThreadDispatcher.Instance().Enqueue(EventBus.RewardAdClosed);

            // HandleOnRewardAdRewarded sets this flag only if the user earned the reward, which
            // decides between complete and skip analytics.
            if (AppState.IsRewardAdRewarded)
            {
                AnalyticsEvent.AdComplete(true, AdvertisingNetwork.AdMob, "game_over", new Dictionary<string, object>
                {
                    {"level", AppState.LevelLabel}
                });
            }
            else
            {
                AnalyticsEvent.AdSkip(true, AdvertisingNetwork.AdMob, "game_over", new Dictionary<string, object>
                {
                    {"level", AppState.LevelLabel}
                });
            }
        }

        /// <summary>
        /// Active menu was changed, so we must check the Banner Ad visibility
        /// </summary>
        /// <param name="menuPage"></param>
        private void HandleOnMenuPageChanged(MenuPage menuPage)
        {
            // When ads are not allowed, the banner is left in whatever state it is in; DisableAds
            // handles hiding it.
            if (!CanShowAd())
                return;

            if (CanShowBanner())
            {
                _banner.Show();
            }
            else if (_banner != null)
            {
                _banner.Hide();
            }
        }

        /// <summary>
        /// Ad is loaded, so if its possible we will show it to the user
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="eventArgs"></param>
        private void HandleOnBannerAdLoaded(object obj, EventArgs eventArgs)
        {
            if (!CanShowAd())
                return;

            // A banner that loads while the current page does not allow it stays hidden until the
            // menu page changes.
            if (CanShowBanner())
            {
                _banner.Show();
            }
        }

        /// <summary>
        /// Failed to load Ad, so we will try again.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="eventArgs"></param>
        private void HandleOnBannerAdFailedToLoad(object obj, AdFailedToLoadEventArgs eventArgs)
        {
            // Each failure requests a new banner, so retries continue for as long as ads stay
            // allowed.
            if (!CanShowAd())
                return;
            
            // Try to create new banner if its failed.
            InitializeBannerAd();
        }

        private void OnDestroy()
        {
            // These are static events, so leaving the handlers attached would keep calling into a
            // destroyed object.
            EventBus.OnMenuPageChanged -= HandleOnMenuPageChanged;
            EventBus.OnGameLoaded -= HandleOnGameLoaded;
            EventBus.OnShowRewardAd -= HandleOnShowRewardAd;
            SceneManager.sceneLoaded -= HandleOnSceneLoaded;
        }
    }
}
