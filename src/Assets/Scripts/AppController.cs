using UnityEngine;
using Assets.Scripts.Entities;
using Assets.Scripts.Helpers;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;

namespace Assets.Scripts
{
    /// <summary>
    /// Persistent singleton that sets up shared state and records level results, coins and sign-in
    /// events.
    /// </summary>
    public class AppController : MonoBehaviour
    {
        public GameConfig GameConfig;
        public const string MainScene = "Main";
        public const string DailyGiftScene = "DailyGift";
        private static AppController _instance;
        private float _deltaTime = 0.0f;
        public bool ShowFPS = true;

        public static AppController Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Initializes the script
        /// </summary>
        private void Awake()
        {
            // These run before the duplicate check, so every load of a scene that holds this
            // object refreshes the scene name and the frequency cap.
            AppState.LoadedScene = SceneManager.GetActiveScene().name;
            // The remote value overrides the cap, with the current value kept as fallback.
            AppState.InterstitialAdFrequencyCapping =
                RemoteSettings.GetInt("InterstitialAdFrequencyCapping", AppState.InterstitialAdFrequencyCapping);

            if (_instance != null)
            {
                DestroyImmediate(gameObject);
                return;
            }

            _instance = this;
            DontDestroyOnLoad(gameObject);
            Application.targetFrameRate = 300;
            AppState.GameData = GameDataManager.Instance.GetGameData();
            LanguageManager.Instance.SetLanguage(
                PlayerPrefs.GetString("Language",
                    LanguageManager.Instance.GetDefaultLanguage()));
            
            EventBus.OnGameLoaded += HandleOnGameLoaded;
            EventBus.OnGameEnd += HandleOnGameEnd;
            EventBus.OnMenuPageChanged += HandleOnMenuPageChanged;
            EventBus.OnUserSignedIn += HandleOnUserSignedIn;
            EventBus.OnGameDataLoaded += HandleOnGameDataLoaded;
            EventBus.OnIAPManagerInitialized += HandleOnIAPManagerInitialized;
            SceneManager.sceneLoaded += HandleOnSceneLoaded;
        }

        private void Start()
        {
        }

        /// <summary>
        /// Level was completed, so lets start counting...
        /// </summary>
        /// <param name="gameResultType"></param>
        /// <param name="starCount"></param>
        /// <param name="coinCount"></param>
        /// <param name="score"></param>
        private void HandleOnGameEnd(GameResultType gameResultType, int starCount, int coinCount, int score)
        {
            if (gameResultType == GameResultType.Complete)
            {
                // Levels are stored zero-based, one below LastLoadedLevelOrder.
                AppState.GameData.SetCompletedLevel(AppState.LastLoadedLevelOrder - 1, AppState.CurrentLevelType,
                    new LevelResult()
                    {
                        Score = score,
                        Star = starCount,
                    });

                if (coinCount > 0)
                {
                    AppState.GameData.CoinCount += coinCount;
                    EventBus.CoinCountChanged();
                    AnalyticsEvent.ItemAcquired(AcquisitionType.Soft, "game_complete", coinCount, "coin");
                }

                // Saved only for completed levels; other results change nothing.
                GameDataManager.Instance.Save();
                GameServicesManager.Instance.SaveCloudData();
            }
        }

        private void HandleOnMenuPageChanged(MenuPage menuPage)
        {
            AppState.ActiveMenuPage = menuPage;
        }

        private void HandleOnGameLoaded()
        {
            // Label such as "Classic-Level3": level type, then scene name.
            AppState.LevelLabel = AppState.CurrentLevelType + "-" + AppState.LoadedScene;
        }

        /// <summary>
        /// Log the login events to analytics
        /// </summary>
        /// <param name="isSucceed"></param>
        /// <param name="silent"></param>
        private void HandleOnUserSignedIn(bool isSucceed, bool silent)
        {
            AnalyticsEvent.Custom(isSucceed ? "sign_in_succeed" : "sign_in_failed");

            if (isSucceed)
            {
                Debug.Log(@"Login succeed...");
                // Purchasing starts only after a successful sign-in, so ad removal is only checked
                // then.
                IAPManager.Instance.InitializePurchasing();
            }
            else
            {
                Debug.LogWarning(@"Login error");
            }
        }

        /// <summary>
        /// Game data was loaded, so lets use it
        /// </summary>
        /// <param name="gameData"></param>
        private void HandleOnGameDataLoaded(GameData gameData)
        {
            AppState.GameData = gameData;
        }

        /// <summary>
        /// Event triggered when the IAP was successfully initialized
        /// </summary>
        /// <param name="controller"></param>
        private void HandleOnIAPManagerInitialized(IStoreController controller)
        {
            // A receipt for this product means ads were bought off; anything else enables ads
            // again.
            Product product = controller.products.WithID(IAPManager.PRODUCT_REMOVEADS);

            if ((product != null) && product.hasReceipt)
            {
                AdsManager.Instance().DisableAds();
            }
            else
            {
                AdsManager.Instance().EnableAds();
            }
        }

        /// <summary>
        /// A scene was loaded, but it is only triggered at the first time if its the main scene.
        /// </summary>
        /// <param name="scene"></param>
        /// <param name="loadSceneMode"></param>
        private void HandleOnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {
            // IsFirstLoad is not cleared here, so each main scene load signs in silently again
            // while it stays true.
            if (AppState.IsFirstLoad && scene.name == MainScene)
            {
                // Sign into Game Services when the game starts.
                // We want it to be silent so the Sign In prompt is not shown
                // if the user isn't already signed in.
                GameServicesManager.Instance.SignIn(true);
            }
        }

        private void OnDestroy()
        {
            EventBus.OnGameEnd -= HandleOnGameEnd;
            EventBus.OnMenuPageChanged -= HandleOnMenuPageChanged;
            EventBus.OnUserSignedIn -= HandleOnUserSignedIn;
            EventBus.OnGameDataLoaded -= HandleOnGameDataLoaded;
            EventBus.OnIAPManagerInitialized -= HandleOnIAPManagerInitialized;
            SceneManager.sceneLoaded -= HandleOnSceneLoaded;
        }

        /// <summary>
        /// Handle application close with Back button.
        /// </summary>
        private void OnApplicationQuit()
        {
            AnalyticsEvent.GameOver();
        }
    }
}
