/*
 * Runs the persistent menu canvas. It finds menus, modals and the loader by path under its own
 * transform, shows one menu page at a time, and refreshes coin counts, translated labels, power-up
 * buttons, level buttons and health icons. A single instance survives scene loads and reacts to
 * EventBus and SceneManager events, while its public methods act as button handlers that raise
 * events back or start coroutines. Level loads fade a loader in before the scene loads and hold
 * activation until Unity reports 0.9 progress. The game-over flow shares _gameOverCoroutine and
 * the stored run results between HandleOnGameEnd, the countdown coroutine and the continue, skip
 * and ad-closed handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Assets.Scripts.Entities;
using Assets.Scripts.Helpers;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

namespace Assets.Scripts
{
    public class UiManager : MonoBehaviour
    {
        /// <summary>
        /// Cached wait reused by the game-over countdown and StartCounterCoroutine, so no new
        /// object is allocated each second. It counts scaled time, so it stalls while
        /// Time.timeScale is 0.
        /// </summary>
        private readonly WaitForSeconds _waitForOneSecond = new WaitForSeconds(1f);
        /// <summary>
        /// Reused buffer for building level paths in SetupLevelSelectionMenu. It is cleared before
        /// each path is appended.
        /// </summary>
        private readonly StringBuilder _levelNameStr = new StringBuilder();

        /// <summary>
        /// Set by the first Awake. Later copies destroy themselves, so this stays the instance that
        /// holds the event subscriptions.
        /// </summary>
        public static UiManager Instance { get; private set; }

        /// <summary>
        /// Alpha given to the CanvasGroup of a button the player cannot use yet, always paired with
        /// interactable = false in this class.
        /// </summary>
        private const float DisabledUiOpacity = 0.5f;

        private Dropdown _languageDropdown;

        /// <summary>
        /// Loader alpha change per second of scaled time. At 2, a full fade in or out takes about
        /// 0.5 seconds.
        /// </summary>
        private const float LoaderSpeed = 2f;

        private Transform _transform;

        /// <summary>
        /// Handle of the tap-to-play blink loop. It is kept so a second loop is not started on top
        /// of the first, and so the loop can be stopped when another page opens.
        /// </summary>
        private Coroutine _tapToPlayAnimationCoroutine;

        /// <summary>
        /// Handle of the game-over offer countdown. The continue, skip and ad-closed paths stop it
        /// so it cannot later switch to the game-over page or end the run.
        /// </summary>
        private Coroutine _gameOverCoroutine;

        /// <summary>
        /// Grid whose first ten children are reused as the level buttons of whichever page is
        /// shown.
        /// </summary>
        private Transform _levelButtonsGroup;

        private Color _lockIconColor = new Color(1f, 1f, 1f, .698f); // 178/255 = .698f
        private string _levelSelectionRootPath;

        private Button _btnPrevButtonComponent;
        private Button _btnNextButtonComponent;

        /// <summary>
        /// Last page passed to ShowMenu. Update reads it to decide where Escape goes back to.
        /// </summary>
        private MenuPage activeMenuPage = MenuPage.MAIN;

        private Transform _modalContainer;

        /// <summary>
        /// Saved score of the level before this run. It is read on game load and compared with the
        /// new score to pick the high-score sprite.
        /// </summary>
        private int _levelsPreviousScore;
        /// <summary>
        /// Results of a run that ended in game over. SkipGameOverOffer uses them to end an endless
        /// run as Complete after the countdown has been stopped.
        /// </summary>
        private int _levelResultStar;
        private int _levelResultScore;
        private int _levelResultCoin;

        private Transform _healthBarGroup;

        /// <summary>
        /// Position in the tutorial popup sequence, from 0 to _basicTutorialCount - 1.
        /// </summary>
        private int _basicTutorialIndex;
        private int _basicTutorialCount;

        private GameObject _basicTutorialsMenu;
        private Transform _basicTutorialsMenuTransform;

        /// <summary>
        /// Tutorial popup objects in child order, indexed by _basicTutorialIndex.
        /// </summary>
        private readonly List<GameObject> _basicTutorialObjects = new List<GameObject>();

        /// <summary>
        /// Handle of the running level load, so LoadLevel can stop an earlier load before starting
        /// another.
        /// </summary>
        private Coroutine _loadLevelCoroutine;

        // Animate Tap To Play
        private Text _tapToPlayButtonText;
        /// <summary>
        /// Text colour captured on the blink loop's first run and restored each time the loop
        /// starts, so a loop stopped mid-fade does not leave the text faded.
        /// </summary>
        private Color _tapToPlayButtonTextColor;

        // Game Slow Down
        private Coroutine _slowMotionPriceEffectCoroutine;

        /// <summary>
        /// Cached on the first slow-down effect: the cost label's CanvasGroup, its transform and
        /// its starting world position, which each run resets to before animating.
        /// </summary>
        private CanvasGroup _costCanvasGroup;
        private Transform _slowMotionCostTransform;

        private Vector3 _slowMotionCostInitPosition;

        /// <summary>
        /// Handle of the next-level-or-quit flow, so repeated taps restart it instead of running it
        /// twice.
        /// </summary>
        private Coroutine _nextLevelOrQuitCoroutine;

        void Awake()
        {
            // A second copy is destroyed at once and returns before subscribing, so the handlers
            // are attached only once.
            if (Instance != null)
            {
                DestroyImmediate(gameObject);
                return;
            }
            
            Instance = this;
            _transform = transform;

            _modalContainer = _transform.Find("ModalContainer");
            _healthBarGroup = _transform.Find("MenuContainer/InGameMenu/healthBar/Group");

            // Keeps the canvas across scene loads. HandleOnSceneLoaded then resets which menus and
            // modals are shown.
            DontDestroyOnLoad(gameObject);

            UpdateCoinCounts(AppState.GameData.CoinCount.ToString());

            #region SetupEvent
            // Every subscription here has a matching removal in OnDestroy. Adding a handler in one
            // place needs the same change in the other.
            EventBus.OnBeforeGameLoad += HandleOnBeforeGameLoad;
            EventBus.OnGameLoaded += HandleOnGameLoaded;
            EventBus.OnGameEnd += HandleOnGameEnd;
            EventBus.OnGameStarted += HandleOnGameStarted;
            EventBus.OnGameQuit += HandleOnGameQuit;
            EventBus.OnVehicleReachedToOutputPoint += HandleOnVehicleReachedToOutputPoint;
            EventBus.OnPowerUpBuyingError += HandleOnPowerUpBuyingError;
            EventBus.OnCoinCountChanged += HandleOnCoinCountChanged;
            EventBus.OnGameSlowDownCompleted += HandleOnGameSlowDownCompleted;
            EventBus.OnRewardAdLoaded += HandleOnRewardedAdLoaded;
            EventBus.OnRewardAdFailedToLoad += HandleOnRewardAdFailedToLoad;
            EventBus.OnRewardAdClosed += HandleOnRewardAdClosed;
            EventBus.OnMenuPageChanged += HandleOnMenuPageChanged;
            EventBus.OnPowerUpBought += HandleOnPowerUpBought;
            SceneManager.sceneLoaded += HandleOnSceneLoaded;
            EventBus.OnGameDataLoaded += HandleOnGameDataLoaded;
            EventBus.OnUserSignedIn += HandleOnUserSignedIn;
            EventBus.OnIAPManagerInitialized += HandleOnIAPManagerInitialized;
            EventBus.OnAdsEnabled += HandleOnAdsEnabled;
            EventBus.OnAdsDisabled += HandleOnAdsDisabled;
            EventBus.OnSpeedToggled += HandleOnSpeedToggled;
            EventBus.OnAchievementsLoaded += HandleOnAchievementsLoaded;
            EventBus.OnLeaderboardScoresLoaded += HandleOnLeaderboardScoresLoaded;
            #endregion
        }

        /// <summary>
        /// Keeps AppState.IsSpeedUp, which ToggleSpeed reads to choose the next state, in step with
        /// the button tint.
        /// </summary>
        private void HandleOnSpeedToggled(bool isActive)
        {
            AppState.IsSpeedUp = isActive;
            UpdateToggleSpeedUI(isActive);
        }

        void Start()
        {
            // A missing preference defaults to 1, so sound and HD effects start switched on. The
            // same keys and default are read again on each game load.
            _transform.Find("MenuContainer/OptionsMenu/Group/toggleSound").GetComponent<Toggle>().isOn = PlayerPrefs.GetInt("IsSoundEnabled", 1) > 0;
            _transform.Find("MenuContainer/OptionsMenu/Group/toggleHdEffects").GetComponent<Toggle>().isOn = PlayerPrefs.GetInt("IsHdEffectsEnabled", 1) > 0;
			// The continue-with-coins button shows its coin cost from GameConfig.
			_transform.Find("MenuContainer/GameOverOffer/Group/btnUseCoin/Text").GetComponent<Text>().text = GameConfig.Instance.RequiredCoinCountToContinuePlaying.ToString();
            _levelButtonsGroup = _transform.Find("MenuContainer/LevelSelection/Group");

            _btnPrevButtonComponent = _transform.Find("MenuContainer/LevelSelection/btnPrev").GetComponent<Button>();
            _btnNextButtonComponent = _transform.Find("MenuContainer/LevelSelection/btnNext").GetComponent<Button>();

            // The restore-purchases option stays visible only on iPhone and macOS players and is
            // hidden on other platforms.
            if (Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.OSXPlayer)
            {
                _transform.Find("MenuContainer/OptionsMenu/Group/btnRestorePurchases").gameObject.SetActive(false);
            }

			#region SetupUiTexts
			// These run in Start, after the lookups above. SetupLevelSelectionMenu needs
			// _levelButtonsGroup and the prev/next buttons found here. The watch-ad button starts
			// hidden until a rewarded ad reports that it has loaded.
			SetUiTexts();
            SyncPowerUpsMenuItemsStatus();
            SetupLevelSelectionMenu();
            SetWatchAdButtonState(false);
            #endregion
        }
        
        void Update()
        {
            // Escape, which Unity also reports for the Android back button, is handled only while
            // the main scene is loaded. Sub-pages step back one level, and the main page asks
            // whether to quit.
            if (Input.GetKeyUp(KeyCode.Escape) && AppState.LoadedScene == AppController.MainScene)
            {
                if(activeMenuPage == MenuPage.LEVEL_TYPE_SELECTION || activeMenuPage == MenuPage.OPTIONS || activeMenuPage == MenuPage.INFO)
                {
                    ShowMenu(MenuPage.MAIN);

                    PlayUiClickEffect();
                }
                else if (activeMenuPage == MenuPage.LEVEL_SELECTION)
                {
                    ShowMenu(MenuPage.LEVEL_TYPE_SELECTION);

                    PlayUiClickEffect();
                }
                else if (activeMenuPage == MenuPage.MAIN)
                {
                    ShowModal(Modals.CONFIRM_QUIT_GAME);
                    PlayUiClickEffect();
                }
            }
        }

        public void AskToQuitApp()
        {
            ShowModal(Modals.CONFIRM_QUIT_GAME);
            PlayUiClickEffect();
        }

        /// <summary>
        /// The watch-ad button is turned on when a rewarded ad loads and off when loading fails or
        /// an ad closes.
        /// </summary>
        private void SetWatchAdButtonState(bool isActive)
        {
            _transform.Find("MenuContainer/GameOverOffer/Group/btnWatchAd").gameObject.SetActive(isActive);
        }

        /// <summary>
        /// Removes every handler added in Awake. EventBus and SceneManager hold them in static
        /// events that outlive this object.
        /// </summary>
        private void OnDestroy()
        {
            #region TeardownEvent
			EventBus.OnBeforeGameLoad -= HandleOnBeforeGameLoad;
            EventBus.OnGameLoaded -= HandleOnGameLoaded;
            EventBus.OnGameStarted -= HandleOnGameStarted;
            EventBus.OnGameEnd -= HandleOnGameEnd;
            EventBus.OnGameQuit -= HandleOnGameQuit;
            EventBus.OnVehicleReachedToOutputPoint -= HandleOnVehicleReachedToOutputPoint;
            EventBus.OnPowerUpBuyingError -= HandleOnPowerUpBuyingError;
            EventBus.OnCoinCountChanged -= HandleOnCoinCountChanged;
            EventBus.OnGameSlowDownCompleted -= HandleOnGameSlowDownCompleted;
            EventBus.OnRewardAdLoaded -= HandleOnRewardedAdLoaded;
            EventBus.OnRewardAdFailedToLoad -= HandleOnRewardAdFailedToLoad;
            EventBus.OnRewardAdClosed -= HandleOnRewardAdClosed;
            EventBus.OnMenuPageChanged -= HandleOnMenuPageChanged;
            EventBus.OnPowerUpBought -= HandleOnPowerUpBought;
            SceneManager.sceneLoaded -= HandleOnSceneLoaded;
            EventBus.OnGameDataLoaded -= HandleOnGameDataLoaded;
            EventBus.OnUserSignedIn -= HandleOnUserSignedIn;
            EventBus.OnIAPManagerInitialized -= HandleOnIAPManagerInitialized;
            EventBus.OnAdsEnabled -= HandleOnAdsEnabled;
            EventBus.OnAdsDisabled -= HandleOnAdsDisabled;
            EventBus.OnSpeedToggled -= HandleOnSpeedToggled;
            EventBus.OnAchievementsLoaded -= HandleOnAchievementsLoaded;
            EventBus.OnLeaderboardScoresLoaded -= HandleOnLeaderboardScoresLoaded;
			#endregion
		}

        /// <summary>
        /// Writes the same text into the four coin counters: main, in-game, power-ups and shop. It
        /// is called at start, on coin-change events and after power-up purchases.
        /// </summary>
        private void UpdateCoinCounts(string coinCount)
        {
			_transform.Find("MenuContainer/MainMenu/coinIcon/coinValue").GetComponent<Text>().text = coinCount;
            _transform.Find("MenuContainer/InGameMenu/coinIcon/coinValue").GetComponent<Text>().text = coinCount;
            _transform.Find("MenuContainer/PowerUpsMenu/coinIcon/coinValue").GetComponent<Text>().text = coinCount;
            _transform.Find("MenuContainer/ShoppingMenu/coinIcon/coinValue").GetComponent<Text>().text = coinCount;
        }

        /// <summary>
        /// Reapplies the translated labels and the language image from AppState.Translate. It is
        /// called at start, after a language toggle and after a power-up purchase, so a new
        /// translation shows without reloading any scene.
        /// </summary>
        private void SetUiTexts()
        {
			#region UISetTexts
			_transform.Find("MenuContainer/MainMenu/tapToPlay/Text").GetComponent<Text>().text = AppState.Translate.TapToPlay;
			_transform.Find("MenuContainer/LevelSelection/Back/Text").GetComponent<Text>().text = AppState.Translate.Back;
			_transform.Find("MenuContainer/OptionsMenu/titleOptions").GetComponent<Text>().text = AppState.Translate.Options;
			_transform.Find("MenuContainer/OptionsMenu/Group/toggleSound/Label").GetComponent<Text>().text = AppState.Translate.Sound;
			_transform.Find("MenuContainer/OptionsMenu/Group/toggleHdEffects/Label").GetComponent<Text>().text = AppState.Translate.HdEffects;
            _transform.Find("MenuContainer/OptionsMenu/Group/btnCloudSync/Label").GetComponent<Text>().text = AppState.Translate.CloudSync;
			_transform.Find("MenuContainer/OptionsMenu/Back/Text").GetComponent<Text>().text = AppState.Translate.Back;
			_transform.Find("MenuContainer/InGameMenu/Tutorials/mountain/Text").GetComponent<Text>().text = AppState.Translate.BasicTutorialMountain;
			_transform.Find("MenuContainer/InGameMenu/Tutorials/mountain/btnOk/Text").GetComponent<Text>().text = AppState.Translate.GotIt;
			_transform.Find("MenuContainer/InGameMenu/Tutorials/switcher/Text").GetComponent<Text>().text = AppState.Translate.BasicTutorialSwitcher;
			_transform.Find("MenuContainer/InGameMenu/Tutorials/switcher/btnOk/Text").GetComponent<Text>().text = AppState.Translate.GotIt;
			_transform.Find("MenuContainer/InGameMenu/Tutorials/slow-down/Text").GetComponent<Text>().text = AppState.Translate.BasicTutorialSlowDown;
			_transform.Find("MenuContainer/InGameMenu/Tutorials/slow-down/btnOk/Text").GetComponent<Text>().text = AppState.Translate.GotIt;
			_transform.Find("MenuContainer/InGameMenu/Tutorials/speed-up/Text").GetComponent<Text>().text = AppState.Translate.BasicTutorialSpeedUp;
            _transform.Find("MenuContainer/InGameMenu/Tutorials/speed-up/btnOk/Text").GetComponent<Text>().text = AppState.Translate.GotIt;
			_transform.Find("MenuContainer/InGameMenu/Tutorials/packages/Text").GetComponent<Text>().text = AppState.Translate.BasicTutorialPackages;
			_transform.Find("MenuContainer/InGameMenu/Tutorials/packages/btnOk/Text").GetComponent<Text>().text = AppState.Translate.GotIt;
			_transform.Find("MenuContainer/InGameGameComplete/Text").GetComponent<Text>().text = AppState.Translate.GameComplete;
			_transform.Find("MenuContainer/InGameGameComplete/Group/btnNextLevel/Text").GetComponent<Text>().text = AppState.Translate.NextLevel;
			_transform.Find("MenuContainer/InGameGameComplete/Group/btnRestart/Text").GetComponent<Text>().text = AppState.Translate.Restart;
			_transform.Find("MenuContainer/InGameGameComplete/Group/btnHome/Text").GetComponent<Text>().text = AppState.Translate.HomeMenu;
			_transform.Find("MenuContainer/InGamePauseMenu/Paused").GetComponent<Text>().text = AppState.Translate.GamePaused;
			_transform.Find("MenuContainer/InGamePauseMenu/Group/btnResume/Text").GetComponent<Text>().text = AppState.Translate.Resume;
			_transform.Find("MenuContainer/InGamePauseMenu/Group/btnRestart/Text").GetComponent<Text>().text = AppState.Translate.Restart;
			_transform.Find("MenuContainer/InGamePauseMenu/Group/btnQuitGame/Text").GetComponent<Text>().text = AppState.Translate.HomeMenu;
			_transform.Find("MenuContainer/InGameGameOverMenu/GameOver").GetComponent<Text>().text = AppState.Translate.GameOver;
			_transform.Find("MenuContainer/InGameGameOverMenu/Group/btnRestart/Text").GetComponent<Text>().text = AppState.Translate.Restart;
			_transform.Find("MenuContainer/InGameGameOverMenu/Group/btnQuitGame/Text").GetComponent<Text>().text = AppState.Translate.HomeMenu;
			_transform.Find("MenuContainer/OptionsMenu/Group/btnRestorePurchases/Label").GetComponent<Text>().text = AppState.Translate.RestorePurchases;
			_transform.Find("MenuContainer/ShoppingMenu/btnBack/Text").GetComponent<Text>().text = AppState.Translate.Back;
			// The offer amounts are fixed strings placed into the translated format's placeholder,
			// such as "5.000" for the 5K offer.
			_transform.Find("MenuContainer/ShoppingMenu/OffersGroup/btnCoins1K/name").GetComponent<Text>().text = string.Format(AppState.Translate.XCoinsMultiline, "1.000");
			_transform.Find("MenuContainer/ShoppingMenu/OffersGroup/btnCoins5K/name").GetComponent<Text>().text = string.Format(AppState.Translate.XCoinsMultiline, "5.000");
			_transform.Find("MenuContainer/ShoppingMenu/OffersGroup/btnCoins10K/name").GetComponent<Text>().text = string.Format(AppState.Translate.XCoinsMultiline, "10.000");
			_transform.Find("MenuContainer/ShoppingMenu/OffersGroup/btnRemoveAds/name").GetComponent<Text>().text = AppState.Translate.RemoveAds;
			_transform.Find("MenuContainer/Loader/Text").GetComponent<Text>().text = AppState.Translate.Loading;
            _transform.Find("MenuContainer/OptionsMenu/Group/toggleLang/Background").GetComponent<Image>().sprite = AppState.Translate.LanguageImage;
            _transform.Find("MenuContainer/OptionsMenu/Group/toggleLang/Label").GetComponent<Text>().text = AppState.Translate.LanguageName;
			_modalContainer.Find("SignInModal/Text").GetComponent<Text>().text = AppState.Translate.ShouldSignInToPerformThisOperation;
			_modalContainer.Find("SignInModal/Group/btnCancel/Text").GetComponent<Text>().text = AppState.Translate.Cancel;
			_modalContainer.Find("SignInModal/Group/btnSignIn/Text").GetComponent<Text>().text = AppState.Translate.SignIn;
			_modalContainer.Find("ConfirmQuitModal/Text").GetComponent<Text>().text = AppState.Translate.DoYouWantToQuit;
			_modalContainer.Find("ConfirmQuitModal/Group/btnNo/Text").GetComponent<Text>().text = AppState.Translate.No;
			_modalContainer.Find("ConfirmQuitModal/Group/btnYes/Text").GetComponent<Text>().text = AppState.Translate.Yes;
			_modalContainer.Find("WaitingModal/Text").GetComponent<Text>().text = AppState.Translate.PleaseWait;
			_modalContainer.Find("InfoModal/btnOk/Text").GetComponent<Text>().text = AppState.Translate.Ok;
			_modalContainer.Find("ErrorModal/btnOk/Text").GetComponent<Text>().text = AppState.Translate.Ok;
			_transform.Find("MenuContainer/InfoMenu/btnBack/Text").GetComponent<Text>().text = AppState.Translate.Back;
			_transform.Find("MenuContainer/LevelTypeSelectionMenu/Panel/btnLevelSelection/Text").GetComponent<Text>().text = AppState.Translate.LevelSelectionButton;
			_transform.Find("MenuContainer/LevelTypeSelectionMenu/Panel/btnEndlessGame/Text").GetComponent<Text>().text = AppState.Translate.EndlessGameButton;
			_transform.Find("MenuContainer/LevelTypeSelectionMenu/btnBack/Text").GetComponent<Text>().text = AppState.Translate.Back;
			#endregion
		}

        /// <summary>
        /// Hides all UI menus
        /// </summary>
        private void HideMenus(bool showLoader = true, bool showMainMenu = false)
        {
            // Deactivates each child of MenuContainer except a Loader that is already active, so a
            // fade in progress stays on screen. An inactive Loader is simply left off.
            for (int i = 0, childCount = _transform.Find("MenuContainer").childCount; i < childCount; i++)
            {
                var menu = _transform.Find("MenuContainer").GetChild(i).gameObject;
                if (menu.name != "Loader" || !menu.activeSelf)
                    menu.SetActive(false);
            }

            // When both flags are set, as in QuitLevelCoroutine, the main menu is turned on while
            // the loader stays on.
            if (showMainMenu)
            {
                _transform.Find("MenuContainer/MainMenu").gameObject.SetActive(true);
            }

            if (showLoader)
            {
                _transform.Find("MenuContainer/Loader").gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Fades the loader in from transparent to opaque in about 0.5 seconds. The time scale is
        /// reset first because the fade steps by Time.deltaTime, which stays 0 while time is
        /// frozen, and the loop would then never end.
        /// </summary>
        private IEnumerator ShowLoader()
        {
            var loader = _transform.Find("MenuContainer/Loader").GetComponent<CanvasGroup>();
            loader.alpha = 0f;

            Time.timeScale = 1f;

            _transform.Find("MenuContainer/Loader").gameObject.SetActive(true);

            //slowly cover the menu page
            while (loader.alpha < 1f)
            {
                // The clamp lets the loop end exactly at 1. For example, alpha 0.98 plus 0.016 × 2
                // gives 1.012, which becomes 1.
                loader.alpha += Time.deltaTime * LoaderSpeed;
                loader.alpha = Mathf.Min(1f, loader.alpha);

                yield return null;
            }
        }

        /// <summary>
        /// Starts from an active, fully opaque loader whatever its previous state, fades it out at
        /// the same rate, and deactivates it at the end. It does not touch Time.timeScale, so it
        /// completes only while time is running.
        /// </summary>
        public IEnumerator HideLoader()
        {
            _transform.Find("MenuContainer/Loader").gameObject.SetActive(true);
            var loader = _transform.Find("MenuContainer/Loader").GetComponent<CanvasGroup>();
            loader.alpha = 1f;

            //slowly stop cover the menu page
            while (loader.alpha > 0f)
            {
                loader.alpha -= Time.deltaTime * LoaderSpeed;
                loader.alpha = Mathf.Max(0f, loader.alpha);

                yield return null;
            }

            _transform.Find("MenuContainer/Loader").gameObject.SetActive(false);
        }

        /// <summary>
        /// After a fixed 3.15 second wait, it draws a random coin gift and passes its type and
        /// count to GiftManager.UseDailyGift. It shows the count on the DailyGiftDrawings page for
        /// two seconds, then covers the screen, loads the main scene and fades the loader out.
        /// </summary>
        public IEnumerator DailyGiftDrawingsEnumerator()
        {
            yield return new WaitForSeconds(3.15f);

            GiftStruct randomGift = GiftManager.GetRandomCoinGift();
            GiftManager.UseDailyGift(randomGift.Type, randomGift.Count);

            _transform.Find("MenuContainer/DailyGiftDrawings").gameObject.SetActive(true);
            _transform.Find("MenuContainer/DailyGiftDrawings/Image/message").GetComponent<Text>().text = randomGift.Count.ToString();

            yield return new WaitForSeconds(2f);

            yield return ShowLoader();

            // Load first selected level
            AsyncOperation sceneLoader = SceneManager.LoadSceneAsync(AppController.MainScene, LoadSceneMode.Single);
            // With activation held, Unity stops the load's progress at 0.9. The check below
            // releases activation at that point, and only then can isDone become true.
            sceneLoader.allowSceneActivation = false;

            while (!sceneLoader.isDone)
            {
                if (Mathf.Approximately(sceneLoader.progress, 0.9f))
                {
                    sceneLoader.allowSceneActivation = true;
                }

                yield return null;
            }

            // Because this object survives the load, the coroutine keeps running into the new
            // scene. HandleOnSceneLoaded's HideMenus leaves the still-active loader in place for
            // this fade-out.
            yield return HideLoader();
        }

        /// <summary>
        /// Rebuilds the ten level buttons for the current page in three passes. First it resets
        /// each in-range button to locked. Then it unlocks those up to the unlocked index, with a
        /// click that loads their level path. Last it marks played levels and fills their stars. It
        /// does nothing outside Classic mode.
        /// </summary>
        private void SetupLevelSelectionMenu()
        {
            if (AppState.CurrentLevelType != LevelType.Classic) return;
            _levelSelectionRootPath = "Scene/Levels/Classic/";
            AppState.TotalLevelCount = GameConfig.Instance.ClassicLevelCount;

            var results = AppState.GameData.CompletedClassicLevels.Results;
            int maxIndex = AppState.TotalLevelCount;
            int itemCount = 10;
            // Example: 25 levels on page 3 give startIndex 20 and 3 pages (25 / 10 rounded up).
            // Buttons 0-4 show levels 21-25, buttons 5-9 are hidden, Prev is enabled and Next is
            // not.
            int startIndex = (AppState.LevelSelectionMenuCurrentPage - 1) * itemCount;
            int allPage = Mathf.CeilToInt((float)maxIndex / itemCount);

            AppState.LevelSelectionMenuPageCount = allPage;

            // Make both buttons disable
            _btnPrevButtonComponent.interactable = false;
            _btnNextButtonComponent.interactable = false;

            if (AppState.LevelSelectionMenuCurrentPage > 1)
            {
                _btnPrevButtonComponent.interactable = true;
            }

            if (AppState.LevelSelectionMenuCurrentPage < AppState.LevelSelectionMenuPageCount)
            {
                _btnNextButtonComponent.interactable = true;
            }

            #region Load all levels
            // The same ten objects serve every page, so each shown button is reset before being
            // unlocked. Its listeners are removed as well, so repeated calls do not stack
            // LoadLevel handlers.
            for (int i = 0; i < itemCount; i++)
            {
                Transform btnLevel = _levelButtonsGroup.GetChild(i);

                if (startIndex + i < AppState.TotalLevelCount)
                {
                    btnLevel.gameObject.SetActive(true);

                    var button = btnLevel.GetComponent<Button>();
                    var starTransform = btnLevel.Find("Stars");

                    button.onClick.RemoveAllListeners();
                    button.interactable = false;

                    btnLevel.Find("bg").GetComponent<Image>().sprite = GameConfig.Instance.LevelButtonDisabled;
                    btnLevel.Find("bg/Text").gameObject.SetActive(false);
                    btnLevel.Find("bg/lock").gameObject.SetActive(true);
                    btnLevel.Find("bg/lock").GetComponent<Image>().color = _lockIconColor;

                    // Reset stars
                    for (int j = 0; j < 3; j++)
                    {
                        starTransform.GetChild(j).GetComponent<Image>().sprite = GameConfig.Instance.EmptyStarIcon;
                    }
                }
                else
                {
                    btnLevel.gameObject.SetActive(false);
                }
            }
            #endregion

            #region Sync Unlocked Levels
            // Levels unlock in order, so the loop stops at the first index past the unlocked one.
            // With unlockedLevelIndex 22 on page 3, buttons 0-2 open levels 21-23 through paths
            // ending in 21, 22 and 23.
            int unlockedLevelIndex = AppState.GameData.GetUnlockedLevelIndex(AppState.CurrentLevelType);

            for (int i = 0; i < itemCount; i++)
            {
                // If the level was not unlocked for now, break from loop.
                if (startIndex + i > unlockedLevelIndex)
                    break;

                Transform btnLevel = _levelButtonsGroup.GetChild(i);
                var button = btnLevel.GetComponent<Button>();

                _levelNameStr.Clear();
                _levelNameStr.Append(_levelSelectionRootPath);
                _levelNameStr.Append(startIndex + i + 1);
                // levelPath is a new local on each iteration, so each listener's closure keeps its
                // own path rather than the last one built.
                string levelPath = _levelNameStr.ToString();

                btnLevel.Find("bg").GetComponent<Image>().sprite = GameConfig.Instance.LevelButtonNotPlayed;
                btnLevel.Find("bg/Text").gameObject.SetActive(true);
                btnLevel.Find("bg/Text").GetComponent<Text>().text = (startIndex + i + 1).ToString();

                btnLevel.Find("bg/lock").gameObject.SetActive(false);
                button.interactable = true;

                // Register onClick event
                button.onClick.AddListener(() =>
                {
                    LoadLevel(levelPath);
                });
            }
            #endregion

            #region Sync Level Results
            // Results are indexed by level index. i % 10 maps an index back to a button because
            // startIndex is a multiple of ten; for example, result 23 goes to button 3. Null
            // entries are skipped and keep the look set above.
            if (results != null)
            {
                for (int i = startIndex; i < Mathf.Min(startIndex + itemCount, results.Length); i++)
                {
                    int indexToUI = i % itemCount;

                    var result = results[i];
                    if (result == null) continue;
                    var btnLevel = _levelButtonsGroup.GetChild(indexToUI);
                    var starTransform = btnLevel.Find("Stars");

                    btnLevel.Find("bg").GetComponent<Image>().sprite = GameConfig.Instance.LevelButtonPlayed;

                    // Fills the first result.Star stars. The others stay empty from the reset
                    // pass.
                    for (int j = 0; j < result.Star; j++)
                    {
                        starTransform.GetChild(j).GetComponent<Image>().sprite = GameConfig.Instance.StarIcon;
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Enables each of the four power-up buttons when PowerUpsManager reports enough coins for
        /// it, and dims the rest to DisabledUiOpacity. It runs at start, after game data loads and
        /// after each power-up purchase, because the coin count decides which ones are affordable.
        /// </summary>
        private void SyncPowerUpsMenuItemsStatus()
        {
            // Vehicle Repair
            bool vehicleRepairAvailable = PowerUpsManager.HasEnoughCoins(PowerUps.VehicleRepair);
            var btnVehicleRepairCanvasGroup = _transform.Find("MenuContainer/PowerUpsMenu/Group/btnVehicleRepair").GetComponent<CanvasGroup>();
            btnVehicleRepairCanvasGroup.interactable = vehicleRepairAvailable;
            btnVehicleRepairCanvasGroup.alpha = vehicleRepairAvailable ? 1 : DisabledUiOpacity;

            // Vehicle Speed Up
            bool vehicleSpeedUpAvailable = PowerUpsManager.HasEnoughCoins(PowerUps.VehicleSpeedUp);
            var btnVehicleSpeedUpCanvasGroup = _transform.Find("MenuContainer/PowerUpsMenu/Group/btnVehicleSpeedUp").GetComponent<CanvasGroup>();
            btnVehicleSpeedUpCanvasGroup.interactable = vehicleSpeedUpAvailable;
            btnVehicleSpeedUpCanvasGroup.alpha = vehicleSpeedUpAvailable ? 1 : DisabledUiOpacity;

            // Game Slow Down
            bool gameSlowDownAvailable = PowerUpsManager.HasEnoughCoins(PowerUps.GameSlowDown);
            var btnSlowMotionCanvasGroup = _transform.Find("MenuContainer/PowerUpsMenu/Group/btnGameSlowDown").GetComponent<CanvasGroup>();
            btnSlowMotionCanvasGroup.interactable = gameSlowDownAvailable;
            btnSlowMotionCanvasGroup.alpha = gameSlowDownAvailable ? 1 : DisabledUiOpacity;

            // Additional Time
            bool additionalTimeAvailable = PowerUpsManager.HasEnoughCoins(PowerUps.AdditionalTime);
            var btnAdditionalTimeCanvasGroup = _transform.Find("MenuContainer/PowerUpsMenu/Group/btnAdditionalTime").GetComponent<CanvasGroup>();
            btnAdditionalTimeCanvasGroup.interactable = additionalTimeAvailable;
            btnAdditionalTimeCanvasGroup.alpha = additionalTimeAvailable ? 1 : DisabledUiOpacity;
        }

        /// <summary>
        /// Refreshes the in-game counters. Endless mode shows the bare package count, while classic
        /// shows it against the total, such as "3/10". The slow-motion button follows
        /// Calculator.CanGameSlowDown.
        /// </summary>
        private void SyncDynamicUiElements()
        {
            _transform.Find("MenuContainer/InGameMenu/packages/passedVehicles").GetComponent<Text>().text = AppState.IsEndlessGame ? AppState.ReachedRightPackageCount.ToString() : $"{AppState.ReachedRightPackageCount}/{AppState.TotalPackageCount}";

            _transform.Find("MenuContainer/InGameMenu/slowMotion").gameObject.GetComponent<Button>().interactable = Calculator.CanGameSlowDown();

            // Unity's object check skips the health icons when no GameController exists. With
            // HealthCount 2, icons 0 and 1 get the active sprite and the rest get the passive one.
            if(GameController.Instance)
            {
                int currentHealthCount = GameController.Instance.HealthCount;
                for (int i = 0, childCount = _healthBarGroup.childCount; i < childCount; i++)
                {
                    _healthBarGroup.GetChild(i).GetComponent<Image>().sprite =
                        (i < currentHealthCount) ? GameConfig.Instance.HealthIconActive : GameConfig.Instance.HealthIconPassive;
                }
            }
        }

        private void HandleOnBeforeGameLoad()
        {
            // Closes a pause page left open from the previous run before the next level loads.
            _transform.Find("MenuContainer/InGamePauseMenu").gameObject.SetActive(false);
        }

        private void HandleOnGameStarted()
        {
            // The speed toggle is enabled once play starts, and the tutorial runs only in the
            // tutorial scene.
            _transform.Find("MenuContainer/InGameMenu/toggleSpeed").GetComponent<Button>().interactable = true;

            if (AppState.IsTutorialScene)
            {
                StartBasicTutorial();
            }

            AnalyticsEvent.LevelStart(AppState.LevelLabel);
        }

        /// <summary>
        /// Shows the first HealthCount of three icon slots and hides the others; for example,
        /// HealthCount 2 hides slot 2. The health bar group needs at least three children.
        /// </summary>
        private void SetupHealthIconsVisibility()
        {
            int healthCount = GameController.Instance.HealthCount;

            for (int i = 0, childCount = 3; i < childCount; i++)
            {
                _healthBarGroup.GetChild(i).gameObject.SetActive((i < healthCount));
            }
        }

        private void HandleOnGameLoaded()
        {
            // Visibility is set before the sprites, so icons beyond the level's health count are
            // hidden and the rest show the current health.
            SetupHealthIconsVisibility();
            SyncDynamicUiElements();

            // The stored 0 or 1 becomes the listener volume directly, which mutes or unmutes the
            // game.
            AudioListener.volume = PlayerPrefs.GetInt("IsSoundEnabled", 1);
            QualitySettings.shadows = PlayerPrefs.GetInt("IsHdEffectsEnabled", 1) > 0 ? ShadowQuality.All : ShadowQuality.Disable;

            // LastLoadedLevelOrder is one-based and GetLevelResult takes an index, so level order
            // 4 reads index 3. With no saved result, the previous score is 0.
            var result = AppState.GameData.GetLevelResult(AppState.LastLoadedLevelOrder - 1, AppState.CurrentLevelType);
            _levelsPreviousScore = result == null ? 0 : result.Score;
        }

        /// <summary>
        /// Shared end-of-run handler. It clears menus without showing the loader, turns speed-up
        /// off, and fills the completion page's score and coin labels. Then it branches: Complete
        /// shows the completion page, and GameOver starts the continue offer.
        /// </summary>
        private void HandleOnGameEnd(GameResultType gameResultType, int starCount, int coinCount, int score)
        {
            HideMenus(false);
            UpdateToggleSpeedUI(false);
            EventBus.SpeedToggled(false);

            // Ties count as a new high score; for example, a previous 120 and a new 120 show the
            // high-score sprite.
            _transform.Find("MenuContainer/InGameGameComplete/Panel/ScoreGroup/Image").GetComponent<Image>().sprite =
                _levelsPreviousScore <= score ? GameConfig.Instance.NewHighScore : GameConfig.Instance.Score;

            _transform.Find("MenuContainer/InGameGameComplete/Panel/EarnedCoins/coinValue").GetComponent<Text>().text =
                string.Format(AppState.Translate.XCoins, coinCount);

            _transform.Find("MenuContainer/InGameGameComplete/Panel/ScoreGroup/score").GetComponent<Text>().text =
                string.Format(AppState.Translate.Score, score);

            switch (gameResultType)
            {
                case GameResultType.Complete:
                    var starsTransform = _transform.Find("MenuContainer/InGameGameComplete/StarsGroup");

                    // Sync stars with collecting the number of stars
                    Sprite star = GameConfig.Instance.StarIcon;
                    Sprite emptyStar = GameConfig.Instance.EmptyStarIcon;

                    bool hasNextLevel = false;

                    // Increase unlocked level counter if player finished last level, and save the game progress
                    if (AppState.CurrentLevelType == LevelType.Classic)
                    {
                        int unlockedLevelIndex = AppState.GameData.GetUnlockedLevelIndex(AppState.CurrentLevelType);
                        // If player completed last unlocked level, increase the counter
                        if (AppState.LastLoadedLevelOrder - 1 == unlockedLevelIndex)
                        {
                            unlockedLevelIndex = Mathf.Min(AppState.TotalLevelCount - 1, unlockedLevelIndex + 1);
                        }

                        AppState.GameData.SetUnlockedLevelIndex(AppState.CurrentLevelType, unlockedLevelIndex);
                        GameDataManager.Instance.Save();

                        // hasNextLevel stays false outside Classic mode, so endless runs never
                        // show the next-level button.
                        hasNextLevel = Calculator.HasNextLevel(AppState.LastLoadedLevelOrder - 1, AppState.TotalLevelCount, unlockedLevelIndex);

                        for (int i = 0; i < 3; i++)
                        {
                            // i <= starCount - 1 fills the first starCount stars; for example, 2
                            // stars gives filled, filled, empty.
                            starsTransform.GetChild(i).GetComponent<Image>().sprite = i <= starCount - 1 ? star : emptyStar;
                        }
                    }

                    _transform.Find("MenuContainer/InGameGameComplete/Group/btnNextLevel").gameObject.SetActive(hasNextLevel);
                    starsTransform.gameObject.SetActive(AppState.CurrentLevelType == LevelType.Classic);
                    // Other menus are not hidden again because HideMenus already ran at the top of
                    // this handler.
                    ShowMenu(MenuPage.GAME_COMPLETE, false);

                    AnalyticsEvent.LevelComplete(AppState.LevelLabel, new Dictionary<string, object>()
                    {
                        { "score", score },
                        { "star", starCount }
                    });

                    break;
                case GameResultType.GameOver:
                    // An earlier countdown is stopped so two offers cannot run at once.
                    if (_gameOverCoroutine != null)
                    {
                        StopCoroutine(_gameOverCoroutine);
                        _gameOverCoroutine = null;
                    }

                    AppState.IsGamePlaying = false;
                    // Time runs at normal speed again, so the countdown's one-second waits, which
                    // use scaled time, actually pass.
                    Time.timeScale = 1f;

                    // DEBUG: keep star/coin/score parameters, we will need it when the rewarded ad video session
                    // finishes and no more chance for player, so Game Over popUp must be set after pop-ups are gone.
                    _levelResultStar = starCount;
                    _levelResultCoin = coinCount;
                    _levelResultScore = score;
                    _gameOverCoroutine = StartCoroutine(GameOverCoroutine(starCount, coinCount, score));
                    break;
            }
        }

        /// <summary>
        /// Shows the first child of the Tutorials group and freezes play. StepNextBasicTutorial
        /// then advances one child at a time. The popup count is read from the group's child count
        /// on each start.
        /// </summary>
        private void StartBasicTutorial()
        {
            AnalyticsEvent.TutorialStart("basic_usage");
            AnalyticsEvent.TutorialStep(1, "basic_usage");

            _basicTutorialIndex = 0;

            if (_basicTutorialsMenu == null)
            {
                // Change reference to the parent GameObject
                _basicTutorialsMenuTransform = _transform.Find("MenuContainer/InGameMenu/Tutorials");
                _basicTutorialsMenu = _basicTutorialsMenuTransform.gameObject;
            }

            _basicTutorialCount = _basicTutorialsMenuTransform.childCount;

            // Disable all tutorial popUps and set to Loop list
            for (int i = 0; i < _basicTutorialCount; i++)
            {
                GameObject child = _basicTutorialsMenuTransform.GetChild(i).gameObject;
                child.SetActive(false);
                _basicTutorialObjects.Add(child);
            }

            _basicTutorialsMenu.SetActive(true);

            _basicTutorialObjects[0].gameObject.SetActive(true);

            EventBus.BeforeTutorialItemShow();

            // A time scale of 0 stops scaled-time movement while the popup is up.
            // StepNextBasicTutorial restores it to 1 after the last popup, and ShowLoader and
            // QuitLevelCoroutine also restore it when leaving.
            Time.timeScale = 0f;
            AppState.IsGamePlaying = false;
        }

        public void StepNextBasicTutorial()
        {
            // With 5 popups, calls at indexes 0 to 3 move to the next popup and report steps 2 to
            // 5. The call at index 4 unfreezes time, hides the group and reports completion.
            if (_basicTutorialIndex < _basicTutorialCount - 1)
            {
                foreach (GameObject basicTutorialObject in _basicTutorialObjects)
                {
                    basicTutorialObject.SetActive(false);
                }

                _basicTutorialIndex++;
                _basicTutorialObjects[_basicTutorialIndex].SetActive(true);

                // Trigger event
                EventBus.BeforeTutorialItemShow();

                AnalyticsEvent.TutorialStep(_basicTutorialIndex + 1, "basic_usage");
            }
            else
            {
                Time.timeScale = 1f;
                AppState.IsGamePlaying = true;
                _basicTutorialsMenu.SetActive(false);

                AnalyticsEvent.TutorialComplete("basic_usage");

                // Achievement progress is reported only for a signed-in user, with 100 meaning
                // fully done. The callback's result is ignored.
                if (Social.localUser.authenticated)
                    Social.ReportProgress(GPGSIds.achievement_finish_tutorial, 100.0f, (bool succeed) => { });
            }
        }

        /// <summary>
        /// Uses Calculator.ShouldDisplayNewChanceOffer to choose between the continue offer and the
        /// game-over page. The offer counts down from the configured seconds; with 5, it shows 5,
        /// 4, 3, 2, 1 over four seconds. Then endless mode ends the run as Complete with these
        /// results, and classic mode shows the game-over page.
        /// </summary>
        private IEnumerator GameOverCoroutine(int starCount, int coinCount, int score)
        {
            if (Calculator.ShouldDisplayNewChanceOffer(AppState.IsRewardAdLoaded, AppState.GameData.CoinCount, AppState.IsEndlessGame, (int)AppState.ReachedRightPackageCount, AppState.TotalPackageCount))
            {
                // The comparison is strict: with a cost of 100, 100 coins hides the button and 101
                // coins shows it.
                bool showUseCoinButton = AppState.GameData.CoinCount > GameConfig.Instance.RequiredCoinCountToContinuePlaying;

                _transform.Find("MenuContainer/GameOverOffer/Group/btnUseCoin").gameObject.SetActive(showUseCoinButton);

                // Analytics event
                if(AppState.IsRewardAdLoaded)
                {
                    AnalyticsEvent.AdOffer(true, AdvertisingNetwork.AdMob, "game_over", new Dictionary<string, object>()
                    {
                        { "level", AppState.LevelLabel }
                    });
                }

                ShowMenu(MenuPage.GAME_OVER_OFFER);
                int countdown = GameConfig.Instance.GameOverOfferCountdownInSeconds;

                // Throw event
                EventBus.SpeedToggled(false);
                UpdateToggleSpeedUI(false);

                // Sync UI
                SyncDynamicUiElements();

                Text countdownComponent = _transform.Find("MenuContainer/GameOverOffer/Countdown").GetComponent<Text>();
                countdownComponent.text = countdown.ToString();

                while (countdown > 1)
                {
                    yield return _waitForOneSecond;

                    countdown--;
                    countdownComponent.text = countdown.ToString();
                }

                yield return null;

                if (AppState.IsEndlessGame)
                {
                    EventBus.GameEnd(GameResultType.Complete, starCount, coinCount, score);
                }
                else
                {
                    ShowMenu(MenuPage.GAME_OVER);
                }
            }
            else
            {
                ShowMenu(MenuPage.GAME_OVER);
            }

            // Reached only when this coroutine runs to its end. Stopping it early through
            // continue, skip or ad close skips this event.
            AnalyticsEvent.LevelFail(AppState.LevelLabel);

            yield return null;
        }

        private void HandleOnGameQuit()
        {
            // Rebuilds the level grid after leaving a level, so unlocks and stars from the run
            // show.
            SetupLevelSelectionMenu();
        }

        private void HandleOnVehicleReachedToOutputPoint(VehicleBase vehicle, LevelItemBase levelItem, bool isMatched)
        {
            // Package count, slow-motion availability and health icons are refreshed after each
            // vehicle reaches an output point.
            SyncDynamicUiElements();
        }

        private void HandleOnPowerUpBuyingError(string message)
        {
            ShowModal(Modals.ERROR, message);
        }

        private void HandleOnCoinCountChanged()
        {
            UpdateCoinCounts(AppState.GameData.CoinCount.ToString());
        }
   
        private void HandleOnGameSlowDownCompleted()
        {
            // After slow motion ends, the slow-motion button is checked again and the speed toggle
            // is enabled.
            _transform.Find("MenuContainer/InGameMenu/slowMotion").gameObject.GetComponent<Button>().interactable = Calculator.CanGameSlowDown();
            _transform.Find("MenuContainer/InGameMenu/toggleSpeed").gameObject.GetComponent<Button>().interactable = true;
        }

        private void HandleOnRewardedAdLoaded()
        {
            SetWatchAdButtonState(true);
        }

        private void HandleOnRewardAdFailedToLoad()
        {
            SetWatchAdButtonState(false);
        }

        private void HandleOnRewardAdClosed()
        {
            // Stops the countdown so it cannot later show the game-over page or end the run. If
            // the ad did not grant its reward, the game-over page is shown now; when it did, this
            // handler changes no page.
            SetWatchAdButtonState(false);

            if (_gameOverCoroutine != null)
            {
                StopCoroutine(_gameOverCoroutine);
                _gameOverCoroutine = null;
            }

            if (!AppState.IsRewardAdRewarded)
            {
                ShowMenu(MenuPage.GAME_OVER);
            }

        }

        private void HandleOnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {
            // Each scene load clears the menus, keeping a loader that is still fading, and closes
            // the modals. The main scene then shows the main page.
            HideMenus(false);
            HideModals();

            if (scene.name == AppController.MainScene)
            {
                ShowMenu(MenuPage.MAIN);
            }
        }

        private void HandleOnMenuPageChanged(MenuPage menuPage)
        {
            // If user's visiting to the main menu, we should start tap to play animation
            if (menuPage == MenuPage.MAIN)
            {
                // The logo punch waits one second on the app's first visit, and the flag is
                // cleared right after so later visits start it at once.
                _transform
                    .Find("MenuContainer/MainMenu/Logo")
                    .DOPunchScale(Vector3.one * GameConfig.Instance.GameLogoPunchScaleValue, GameConfig.Instance.GameLogoPunchScaleDuration)
                    .SetDelay(AppState.IsFirstLoad ? 1f : 0f);

                AppState.IsFirstLoad = false;

                // The running blink loop is stopped before a new one starts, so two loops never
                // fade the same text in opposite directions.
                if (_tapToPlayAnimationCoroutine != null)
                {
                    StopCoroutine(_tapToPlayAnimationCoroutine);
                    _tapToPlayAnimationCoroutine = null;
                }

                _tapToPlayAnimationCoroutine = StartCoroutine(StartTapToPlayAnimation());
            }
            else
            {
                if (_tapToPlayAnimationCoroutine != null)
                {
                    StopCoroutine(_tapToPlayAnimationCoroutine);
                    _tapToPlayAnimationCoroutine = null;
                }
            }
        }

        private void HandleOnPowerUpBought()
        {
            // After a purchase, coins, power-up availability and labels are refreshed together.
            UpdateCoinCounts(AppState.GameData.CoinCount.ToString());
            SyncPowerUpsMenuItemsStatus();
            SetUiTexts();
        }

        private void HandleOnGameDataLoaded(GameData gameData)
        {
            // Loaded game data can change coins and unlocks, so power-up buttons and the level
            // grid are rebuilt.
            SyncPowerUpsMenuItemsStatus();
            SetupLevelSelectionMenu();
        }

        private void HandleOnUserSignedIn(bool isSucceed, bool silent)
        {
            // Success closes any open modal, such as the waiting modal that SignIn opens. A failed
            // sign-in shows an error only when it was not silent.
            if (isSucceed)
            {
                HideModals();
            }
            else if (!silent)
            {
                ShowModal(Modals.ERROR, AppState.Translate.LoginError);
            }
        }

        private void HandleOnAdsDisabled()
        {
            // The remove-ads offer is dimmed and locked once ads are disabled, and restored when
            // they are enabled.
            var btnRemoveAdsCanvasGroup = _transform.Find("MenuContainer/ShoppingMenu/OffersGroup/btnRemoveAds").GetComponent<CanvasGroup>();
            btnRemoveAdsCanvasGroup.interactable = false;
            btnRemoveAdsCanvasGroup.alpha = DisabledUiOpacity;
        }

        private void HandleOnAdsEnabled()
        {
            var btnRemoveAdsCanvasGroup = _transform.Find("MenuContainer/ShoppingMenu/OffersGroup/btnRemoveAds").GetComponent<CanvasGroup>();
            btnRemoveAdsCanvasGroup.interactable = true;
            btnRemoveAdsCanvasGroup.alpha = 1f;
        }

        /// <summary>
        /// Fills each offer's price label with the store's localized price. Products with other ids
        /// are ignored, and a label whose product is missing keeps its current text.
        /// </summary>
        private void HandleOnIAPManagerInitialized(IStoreController controller)
        {
            var btn1KCurrency = _transform.Find("MenuContainer/ShoppingMenu/OffersGroup/btnCoins1K/price").GetComponent<Text>();
            var btn5KCurrency = _transform.Find("MenuContainer/ShoppingMenu/OffersGroup/btnCoins5K/price").GetComponent<Text>();
            var btn10KCurrency = _transform.Find("MenuContainer/ShoppingMenu/OffersGroup/btnCoins10K/price").GetComponent<Text>();
            var btnRemoveAdsCurrency = _transform.Find("MenuContainer/ShoppingMenu/OffersGroup/btnRemoveAds/price").GetComponent<Text>();

            foreach (var product in controller.products.all)
            {
                switch (product.definition.id)
                {
                    case IAPManager.PRODUCT_1K_Coin:
                        btn1KCurrency.text = product.metadata.localizedPriceString;
                        break;
                    case IAPManager.PRODUCT_5K_Coin:
                        btn5KCurrency.text = product.metadata.localizedPriceString;
                        break;
                    case IAPManager.PRODUCT_10K_Coin:
                        btn10KCurrency.text = product.metadata.localizedPriceString;
                        break;
                    case IAPManager.PRODUCT_REMOVEADS:
                        btnRemoveAdsCurrency.text = product.metadata.localizedPriceString;
                        break;
                }
            }
        }

        private void HandleOnAchievementsLoaded(IAchievement[] achievements)
        {
            // The achievements button is only ever turned on, and only when at least one
            // achievement has loaded. An empty list leaves it as it was.
            if (achievements.Length > 0)
            {
                _transform.Find("MenuContainer/MainMenu/btnAchievements").gameObject.SetActive(true);
            }
        }

        private void HandleOnLeaderboardScoresLoaded(bool success)
        {
            // The leaderboards button is only ever turned on, here after a successful load.
            if (success)
            {
                _transform.Find("MenuContainer/MainMenu/btnLeaderboards").gameObject.SetActive(true);
            }
        }

        public void LoadLevel(string levelPath)
        {
            // Stopping the earlier coroutine means the newest request is the one that loads. A
            // stopped load does not undo what it had already done, such as showing the loader.
            if (_loadLevelCoroutine != null)
            {
                StopCoroutine(_loadLevelCoroutine);
            }

            _loadLevelCoroutine = StartCoroutine(LoadGameCoroutine(levelPath));
        }

        public void RestartGame()
        {
            // This event accidentally raise up. So use this hack instead
            AnalyticsEvent.Custom("level_restart", new Dictionary<string, object>()
            {
                { "level", AppState.LevelLabel }
            });

            // The restart reloads AppState.LoadedScene synchronously through RestartGameCoroutine.
            StartCoroutine(RestartGameCoroutine());
        }

        public void QuitLevel()
        {
            AnalyticsEvent.LevelQuit(AppState.LevelLabel);

            StartCoroutine(QuitLevelCoroutine());
        }

        public void ResumeGame()
        {
            // Only the page changes and the event is raised here. Resuming time is left to
            // listeners of BeforeGameResume.
            ShowMenu(MenuPage.IN_GAME);
            EventBus.BeforeGameResume();
        }

        public void QuitApp()
        {
            Application.Quit();
        }

        public void PauseGame()
        {
            ShowMenu(MenuPage.GAME_PAUSE);
            EventBus.GamePaused();
        }

        public void PlayUiClickEffect()
        {
            EventBus.UiClicked();
        }

        public void ToggleSound()
        {
            // The toggle's value has already changed when this runs. The value is stored as 1 or 0
            // under the key that Start and HandleOnGameLoaded read, and the listener is muted or
            // unmuted at once.
            bool isSoundEnabled =
                _transform.Find("MenuContainer/OptionsMenu/Group/toggleSound").GetComponent<Toggle>().isOn;

            PlayerPrefs.SetInt("IsSoundEnabled", isSoundEnabled ? 1 : 0);
            AudioListener.volume = isSoundEnabled ? 1 : 0;
        }

        public void ToggleHdEffects()
        {
            // Stores 1 or 0 under the key read on start and on each game load, and switches
            // shadows at once.
            bool isHdEffectsEnabled =
                _transform.Find("MenuContainer/OptionsMenu/Group/toggleHdEffects").GetComponent<Toggle>().isOn;

            PlayerPrefs.SetInt("IsHdEffectsEnabled", isHdEffectsEnabled ? 1 : 0);
            QualitySettings.shadows = isHdEffectsEnabled ? ShadowQuality.All : ShadowQuality.Disable;
        }

        public void CloudSync()
        {
            GameServicesManager.Instance.LoadCloudData();
        }

        public void WatchRewardAdThenContinuePlay()
        {
            EventBus.ShowRewardAd();
        }

        public void ToggleSpeed()
        {
            // Speed-up cannot be toggled while slow motion is active. Otherwise, the opposite of
            // the current state is raised.
            if (!AppState.IsGameSlowDown)
                EventBus.SpeedToggled(!AppState.IsSpeedUp);
        }

        private void UpdateToggleSpeedUI(bool isActive)
        {
            // An active speed-up shows the toggle half transparent; an inactive one shows it
            // opaque white.
            _transform.Find("MenuContainer/InGameMenu/toggleSpeed").gameObject.GetComponent<Image>().color = isActive ? new Color(255, 255, 255, 0.5f) : Color.white;
        }

        public void RequestGameSlowDown()
        {
            // The cost effect plays only when slowing down is allowed, and it restarts any effect
            // already running. The request event is raised either way, and the counters are
            // refreshed afterwards so the slow-motion button reflects the new state.
            if (Calculator.CanGameSlowDown())
            {
                if (_slowMotionPriceEffectCoroutine != null)
                    StopCoroutine(_slowMotionPriceEffectCoroutine);

                _slowMotionPriceEffectCoroutine = StartCoroutine(GameSlowDownCheckoutEffect());
            }

            EventBus.GameSlowDownRequested();

            SyncDynamicUiElements();
        }

        /// <summary>
        /// With a multiplier of 1, the cost label rises 50 units while fading in over 0.3 seconds
        /// and holds until 1 second has passed. It then rises another 180 units over 0.6 seconds
        /// while fading out over 0.5 seconds. A multiplier of 2 doubles each time.
        /// </summary>
        private IEnumerator GameSlowDownCheckoutEffect()
        {
            if (_slowMotionCostTransform == null)
            {
                _slowMotionCostTransform = _transform.Find("MenuContainer/InGameMenu/slowMotion/cost");
                _costCanvasGroup = _slowMotionCostTransform.GetComponent<CanvasGroup>();
                _slowMotionCostInitPosition = _slowMotionCostTransform.position;
            }

            float durationMultipler = GameConfig.Instance.SlowDownMultiplier;

            // Resetting to the cached start keeps a restarted effect from beginning where the last
            // one left off.
            _slowMotionCostTransform.position = _slowMotionCostInitPosition;
            _costCanvasGroup.alpha = 0f;

            _slowMotionCostTransform.DOMoveY(
                (_slowMotionCostTransform.position.y + 50f), (.3f * durationMultipler));
            _costCanvasGroup.DOFade(1f, 0.3f * durationMultipler);

            yield return new WaitForSeconds(1f * durationMultipler);

            _slowMotionCostTransform.DOMoveY(
                _slowMotionCostTransform.position.y + 180f, 0.6f * durationMultipler);
            _costCanvasGroup.DOFade(0f, 0.5f * durationMultipler);
        }

        public void ShowMainMenu()
        {
            ShowMenu(MenuPage.MAIN);
        }

        public void TapToPlay()
        {
            AnalyticsEvent.FirstInteraction("tab_to_play");
            ShowLevelTypeSelectionMenu();
        }

        public void ShowLevelTypeSelectionMenu()
        {
            ShowMenu(MenuPage.LEVEL_TYPE_SELECTION);
            AnalyticsEvent.Custom("show_level_type_selection_menu");
        }

        public void ShowLevelSelectionMenu()
        {
            ShowMenu(MenuPage.LEVEL_SELECTION);
            AnalyticsEvent.Custom("show_level_selection_menu");
        }

        public void ShowOptionsMenu()
        {
            ShowMenu(MenuPage.OPTIONS);
        }

        public void ShowPowerUpsMenu()
        {
            ShowMenu(MenuPage.POWER_UPS);
        }

        public void ShowShoppingMenu()
        {
            // Only allows to enter if user signed in with its account
            if (!Social.localUser.authenticated)
            {
                AnalyticsEvent.Custom("shop_clicked_before_signin");
                ShowModal(Modals.SIGN_IN);
                return;
            }

            // Trigger events
            AnalyticsEvent.StoreOpened(StoreType.Premium);

            ShowMenu(MenuPage.SHOPPING);
        }

        public void ShowInfoMenu()
        {
            AnalyticsEvent.Custom("show_info_menu");
            ShowMenu(MenuPage.INFO);
        }

        public void BuyVehicleRepair()
        {
            BuyPowerUps(PowerUps.VehicleRepair);
        }

        public void BuyVehicleSpeedUp()
        {
            BuyPowerUps(PowerUps.VehicleSpeedUp);
        }

        public void BuyGameSlowDown()
        {
            BuyPowerUps(PowerUps.GameSlowDown);
        }

        public void BuyAdditionalTime()
        {
            BuyPowerUps(PowerUps.AdditionalTime);
        }

        public void NextLevelOrQuit()
        {
            // An earlier run is stopped first, so repeated taps do not load two levels or quit
            // twice.
            if (_nextLevelOrQuitCoroutine != null)
            {
                StopCoroutine(_nextLevelOrQuitCoroutine); _nextLevelOrQuitCoroutine = null;
            }

            _nextLevelOrQuitCoroutine = StartCoroutine(NextLevelOrQuitCoroutine());
        }

        /// <summary>
        /// Goes to the next classic level when Calculator.HasNextLevel allows it, after raising
        /// BeforeGameQuit and waiting for ShowInterstirialAdCoroutine. Otherwise it quits the
        /// level. The next level is requested by its order number as text; for example, order 4
        /// loads "5".
        /// </summary>
        private IEnumerator NextLevelOrQuitCoroutine()
        {
            int currentLevelIndex = AppState.LastLoadedLevelOrder - 1;

            if (AppState.CurrentLevelType == LevelType.Classic && Calculator.HasNextLevel(currentLevelIndex, AppState.TotalLevelCount, AppState.GameData.GetUnlockedLevelIndex(AppState.CurrentLevelType)))
            {
                EventBus.BeforeGameQuit();
                yield return StartCoroutine(AdsManager.Instance().ShowInterstirialAdCoroutine());
                LoadLevel((AppState.LastLoadedLevelOrder + 1).ToString());
            }
            else
            {
                QuitLevel();
            }
        }

        public void ToggleLanguage()
        {
            // The toggled language takes effect once SetUiTexts reruns below. The analytics event
            // logs the language saved in PlayerPrefs.
            LanguageManager.Instance.ToggleLanguage();

            AnalyticsEvent.Custom("toggle_language", new Dictionary<string, object>()
            {
                { "language", PlayerPrefs.GetString("Language") }
            });

            SetUiTexts();
        }

        /// <summary>
        /// Buys when PowerUpsManager reports enough coins and raises PowerUpBought. Otherwise, it
        /// raises PowerUpBuyingError with the translated message, and HandleOnPowerUpBuyingError
        /// shows that message in the error modal.
        /// </summary>
        private void BuyPowerUps(PowerUps powerUps)
        {
            if (PowerUpsManager.HasEnoughCoins(powerUps))
            {
                PowerUpsManager.BuyPowerUp(powerUps);
                EventBus.PowerUpBought();
            }
            else
            {
                EventBus.PowerUpBuyingError(AppState.Translate.DontHaveEnoughCoins);
            }
        }

        /// <summary>
        /// Maps the page to its child under MenuContainer, with MAIN and any unlisted page falling
        /// back to MainMenu. It records the page for Escape handling, optionally hides the other
        /// menus, activates the page and raises MenuPageChanged for listeners.
        /// </summary>
        public void ShowMenu(MenuPage menuPage, bool hideOtherMenus = true)
        {
            StringBuilder builder = new StringBuilder("MenuContainer/");

            #region Analytics
            AnalyticsEvent.ScreenVisit("menu_" + menuPage);
            #endregion

            switch (menuPage)
            {
                case MenuPage.DAILY_GIFT:
                    builder.Append("DailyGiftDrawings");
                    break;
                case MenuPage.GAME_COMPLETE:
                    builder.Append("InGameGameComplete");
                    break;
                case MenuPage.GAME_OVER_OFFER:
                    builder.Append("GameOverOffer");
                    break;
                case MenuPage.GAME_OVER:
                    builder.Append("InGameGameOverMenu");
                    break;
                case MenuPage.GAME_PAUSE:
                    builder.Append("InGamePauseMenu");
                    break;
                case MenuPage.IN_GAME:
                    builder.Append("InGameMenu");
                    break;
                case MenuPage.LEVEL_SELECTION:
                    builder.Append("LevelSelection");
                    break;
                case MenuPage.OPTIONS:
                    builder.Append("OptionsMenu");
                    break;
                case MenuPage.POWER_UPS:
                    builder.Append("PowerUpsMenu");
                    break;
                case MenuPage.SHOPPING:
                    builder.Append("ShoppingMenu");
                    break;
                case MenuPage.INFO:
                    builder.Append("InfoMenu");
                    break;
                case MenuPage.LEVEL_TYPE_SELECTION:
                    builder.Append("LevelTypeSelectionMenu");
                    break;
                default:
                    builder.Append("MainMenu");
                    break;
            }

            activeMenuPage = menuPage;

            if (hideOtherMenus)
            {
                // The loader is not requested here, but a loader that is still active stays on, so
                // switching pages during a fade does not cut it off.
                HideMenus(false);
            }

            _transform.Find(builder.ToString()).gameObject.SetActive(true);

            EventBus.MenuPageChanged(menuPage);
        }

        /// <summary>
        /// Shows one modal at a time: each child is hidden first, then the container and the chosen
        /// child are activated. Only INFO and ERROR use the message, which is written before the
        /// modal appears.
        /// </summary>
        public void ShowModal(Modals modal, string message = null)
        {
            string modalName = string.Empty;

            // Hide all relevant GameObjects as children
            for (int i = 0, childCount = _modalContainer.childCount; i < childCount; i++)
            {
                _modalContainer.GetChild(i).gameObject.SetActive(false);
            }

            switch (modal)
            {
                case Modals.SIGN_IN:
                    modalName = "SignInModal";
                    break;
                case Modals.CONFIRM_QUIT_GAME:
                    modalName = "ConfirmQuitModal";
                    break;
                case Modals.WAITING:
                    modalName = "WaitingModal";
                    break;
                case Modals.INFO:
                    modalName = "InfoModal";
                    _modalContainer.Find("InfoModal/Text").GetComponent<Text>().text = message;
                    break;
                case Modals.ERROR:
                    modalName = "ErrorModal";
                    _modalContainer.Find("ErrorModal/Text").GetComponent<Text>().text = message;
                    break;
            }

            _modalContainer.gameObject.SetActive(true);
            _modalContainer.Find(modalName).gameObject.SetActive(true);
        }

        public void HideModals()
        {
            // Only the container is deactivated. Its children keep their state until the next
            // ShowModal resets them.
            _modalContainer.gameObject.SetActive(false);
        }

        public void LevelSelectionMenu_Next()
        {
            // Clamped to the page count set by the last SetupLevelSelectionMenu; for example, Next
            // on page 3 of 3 stays on page 3.
            AppState.LevelSelectionMenuCurrentPage = Mathf.Min(
                    AppState.LevelSelectionMenuCurrentPage + 1, AppState.LevelSelectionMenuPageCount);

            SetupLevelSelectionMenu();
        }

        public void LevelSelectionMenu_Prev()
        {
            // Clamped at 1, so Prev on the first page stays on the first page.
            AppState.LevelSelectionMenuCurrentPage = Mathf.Max(
                AppState.LevelSelectionMenuCurrentPage - 1, 1);

            SetupLevelSelectionMenu();
        }

        /// <summary>
        /// Runs until stopped. While the text is hidden, it waits one frame at a time. Otherwise,
        /// it fades the text out over the loop time T, waits T, fades it in over T and waits T
        /// again, so one blink lasts 2T of scaled time.
        /// </summary>
        private IEnumerator StartTapToPlayAnimation()
        {
            if (!_tapToPlayButtonText)
            {
                _tapToPlayButtonText = _transform.Find("MenuContainer/MainMenu/tapToPlay/Text").GetComponent<Text>();
                _tapToPlayButtonTextColor = _tapToPlayButtonText.color;
            }

            _tapToPlayButtonText.color = _tapToPlayButtonTextColor;

            while (true)
            {
                if (!_tapToPlayButtonText.gameObject.activeInHierarchy)
                {
                    yield return null;
                    continue;
                }

                _tapToPlayButtonText.DOFade(0f, GameConfig.Instance.TapToPlayAnimationLoopTime);

                yield return new WaitForSeconds(GameConfig.Instance.TapToPlayAnimationLoopTime);

                _tapToPlayButtonText.DOFade(1f, GameConfig.Instance.TapToPlayAnimationLoopTime);

                yield return new WaitForSeconds(GameConfig.Instance.TapToPlayAnimationLoopTime);
            }
        }

        public IEnumerator StartCounterCoroutine()
        {
            // Waits one second of scaled time using the cached wait.
            yield return _waitForOneSecond;
        }

        /// <summary>
        /// Order: cover the screen, hide the menus with the loader kept on, add the restart events
        /// and ad when restarting, raise BeforeGameLoading, then load. The loader is not hidden
        /// here.
        /// </summary>
        private IEnumerator LoadGameCoroutine(string levelName, bool isAsync = true, bool isRestarting = false)
        {
            yield return ShowLoader();

            HideMenus();

            if (isRestarting)
            {
                // Process events
                EventBus.BeforeGameRestart();

                yield return StartCoroutine(AdsManager.Instance().ShowInterstirialAdCoroutine());
            }

            EventBus.BeforeGameLoading();

            if (isAsync)
            {
                // Load first selected level
                AsyncOperation sceneLoader = SceneManager.LoadSceneAsync(levelName.ToLower());
                // Activation is held until progress reaches 0.9, the point where Unity pauses a
                // held load, and released there so the loop can finish.
                sceneLoader.allowSceneActivation = false;

                while (!sceneLoader.isDone)
                {
                    if (Mathf.Approximately(sceneLoader.progress, 0.9f))
                    {
                        sceneLoader.allowSceneActivation = true;
                    }

                    yield return null;
                }
            }
            else
            {
                // Load first selected level
                SceneManager.LoadScene(AppState.LoadedScene);
                yield return null;
            }
        }

        private IEnumerator RestartGameCoroutine()
        {
            EventBus.RequestGameRestart();

            yield return LoadGameCoroutine(AppState.LoadedScene, false, true);

            // Raised only after the load coroutine's final frame, once the synchronous reload has
            // taken effect.
            EventBus.GameRestarted();
        }

        /// <summary>
        /// Order matters here. The timescale reset comes first, so that after a pause the ad's
        /// status wait and then the loader fade advance. The level's start is stopped with it, so a
        /// countdown held by the pause cannot, once time runs again, start the level or let its
        /// tutorial freeze time behind the loader. The screen is fully covered before GameQuit
        /// rebuilds the level grid and the main menu is shown under the loader. It is revealed
        /// last.
        /// </summary>
        private IEnumerator QuitLevelCoroutine()
        {
            EventBus.BeforeGameQuit();

            // Make sure that Time.timeScale was set to 1f before quit the level
            Time.timeScale = 1f;
            // StopAllCoroutines stops only the coroutines running on GameController's own
            // MonoBehaviour, not the ones this class runs.
            GameController.Instance.StopAllCoroutines();

            yield return StartCoroutine(AdsManager.Instance().ShowInterstirialAdCoroutine());

            yield return ShowLoader();

            yield return new WaitForSeconds(1f);

            EventBus.GameQuit();

            HideMenus(true, true);

            yield return HideLoader();
        }

        /// <summary>
        /// Each store button logs the click with the product id and a readable name, then hands the
        /// purchase to IAPManager.
        /// </summary>
        public void Buy_1K_COIN()
        {
            AnalyticsEvent.StoreItemClick(StoreType.Premium, IAPManager.PRODUCT_1K_Coin, "1K Coins");
            IAPManager.Instance.Buy_1K_COIN();
        }

        public void Buy_5K_COIN()
        {
            AnalyticsEvent.StoreItemClick(StoreType.Premium, IAPManager.PRODUCT_5K_Coin, "5K Coins");
            IAPManager.Instance.Buy_5K_COIN();
        }

        public void Buy_10K_COIN()
        {
            AnalyticsEvent.StoreItemClick(StoreType.Premium, IAPManager.PRODUCT_10K_Coin, "10K Coins");
            IAPManager.Instance.Buy_10K_COIN();
        }

        public void Buy_Remove_Ads()
        {
            AnalyticsEvent.StoreItemClick(StoreType.Premium, IAPManager.PRODUCT_REMOVEADS, "Remove Ads");
            IAPManager.Instance.Buy_Remove_Ads();
        }

        public void SignIn()
        {
            // The waiting modal stays up until HandleOnUserSignedIn closes it on success or
            // replaces it with an error on a non-silent failure.
            ShowModal(Modals.WAITING);
            GameServicesManager.Instance.SignIn(false);
        }

        public void SignOut()
        {
            GameServicesManager.Instance.SignOut();
        }

        public void RestorePurchases()
        {
            IAPManager.Instance.RestorePurchases();
        }

        public void PayCoinsToResumeGame()
        {
            // Does nothing when coins fall short of the cost. Otherwise, it deducts the cost,
            // saves, raises CoinCountChanged, stops the countdown so it cannot end the run or show
            // game over, and resumes play. For example, 250 coins and a cost of 100 leave 150.
            if (AppState.GameData.CoinCount >= GameConfig.Instance.RequiredCoinCountToContinuePlaying)
            {
                AppState.GameData.CoinCount -= GameConfig.Instance.RequiredCoinCountToContinuePlaying;
                GameDataManager.Instance.Save();

                EventBus.CoinCountChanged();

                if (_gameOverCoroutine != null)
                {
                    StopCoroutine(_gameOverCoroutine);
                    _gameOverCoroutine = null;
                }

                GameController.Instance.ResumeGameAfterTheGameOverPricePaid();
            }
        }

        public void SkipGameOverOffer()
        {
            if (_gameOverCoroutine != null)
            {
                StopCoroutine(_gameOverCoroutine);
                _gameOverCoroutine = null;
            }

            // Classic mode shows the game-over page at once. Endless mode ends the run as Complete
            // with the results kept by HandleOnGameEnd.
            if (AppState.CurrentLevelType == LevelType.Classic)
            {
                ShowMenu(MenuPage.GAME_OVER);
            }
            else
            {
                EventBus.GameEnd(GameResultType.Complete, _levelResultStar, _levelResultCoin, _levelResultScore);
            }
        }

        public void ShowLeaderboards()
        {
            // Leaderboards open only for a signed-in user. Otherwise, the sign-in modal is shown.
            if (!Social.localUser.authenticated)
            {
                ShowModal(Modals.SIGN_IN);
                return;
            }

            Social.ShowLeaderboardUI();
        }

        public void ShowAchievements()
        {
            // Achievements open only for a signed-in user. Otherwise, the sign-in modal is shown.
            if (!Social.localUser.authenticated)
            {
                ShowModal(Modals.SIGN_IN);
                return;
            }

            Social.ShowAchievementsUI();
        }

        public void PlayEndlessGame()
        {
            // The path is lowercased by LoadGameCoroutine before the scene loads.
            LoadLevel("Scene/Levels/Endless");
        }
    }
}
