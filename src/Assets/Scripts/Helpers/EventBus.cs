/*
 * Static event hub that lets game systems, UI, ads, purchases and Play Games code signal each
 * other without holding references to each other. Each public method raises the event of the same
 * meaning and passes its arguments through unchanged. Raising uses the null-conditional invoke, so
 * raising an event with no subscribers does nothing. Handlers run synchronously on the raising
 * thread in subscription order, and an exception in one handler skips the rest and reaches the
 * caller. Because the events are static, a subscriber stays attached until it removes its handler,
 * even after its own object is gone.
 */
using System;
using Assets.Scripts.Entities;
using UnityEngine.Purchasing;
using UnityEngine.SocialPlatforms;

namespace Assets.Scripts.Helpers
{
    public static class EventBus
    {
        /// <summary>
        /// The Before/after event pairs (load, restart, resume, quit, vehicle arrival) only happen
        /// in that order if callers raise them in that order; nothing here enforces it.
        /// </summary>
        public static event Action OnBeforeGameLoad;
        public static event Action OnGameLoaded;
        public static event Action OnGameStarted;
        public static event Action OnRequestGameRestart;
        public static event Action OnBeforeGameRestart;
        public static event Action OnGameRestarted;
        public static event Action OnGamePaused;
        public static event Action OnBeforeGameResume;
        public static event Action OnGameResumed;
        public static event Action OnSwitchToggled;
        public static event Action<bool> OnSpeedToggled;
        /// <summary>
        /// Arguments arrive as result type, star count, coin count and score, in the order GameEnd
        /// receives them.
        /// </summary>
        public static event Action<GameResultType, int, int, int> OnGameEnd;
        public static event Action OnBeforeGameQuit;
        public static event Action OnGameQuit;
        /// <summary>
        /// Both arrival events carry the same vehicle, level item and match flag; the Before
        /// variant lets handlers act ahead of those subscribed to the arrival itself, provided the
        /// caller raises both.
        /// </summary>
        public static event Action<VehicleBase, LevelItemBase, bool> OnBeforeVehicleReachedToOutputPoint;
        public static event Action<VehicleBase, LevelItemBase, bool> OnVehicleReachedToOutputPoint;
        public static event Action OnUiClicked;
        public static event Action OnPowerUpBought;
        public static event Action<string> OnPowerUpBuyingError;
        /// <summary>
        /// GiftManager.UseGift raises this after it changes AppState.GameData.CoinCount for a coin
        /// gift, before GameDataManager saves the data.
        /// </summary>
        public static event Action OnCoinCountChanged;
        public static event Action OnGameSlowDownRequested;
        public static event Action OnGameSlowDownStarted;
        public static event Action OnGameSlowDownCompleted;
        public static event Action OnRewardAdLoaded;
        public static event Action OnRewardAdFailedToLoad;
        public static event Action OnShowRewardAd;
        public static event Action OnRewardAdRewarded;
        public static event Action OnRewardAdClosed;
        public static event Action<MenuPage> OnMenuPageChanged;
        /// <summary>
        /// GameServicesManager raises this with the object it just deserialized from cloud storage
        /// and assigned to AppState.GameData.
        /// </summary>
        public static event Action<GameData> OnGameDataLoaded;
        /// <summary>
        /// The first flag says whether authentication succeeded and the second is the silent flag
        /// the sign-in was requested with; GameServicesManager raises it for failures as well.
        /// </summary>
        public static event Action<bool, bool> OnUserSignedIn;
        public static event Action OnUserSignedOut;
        public static event Action<IStoreController> OnIAPManagerInitialized;
        public static event Action OnAdsDisabled;
        public static event Action OnAdsEnabled;
        public static event Action OnResumeGameAfterTheGameOverPricePaid;
        public static event Action OnBeforeTutorialItemShow;
        /// <summary>
        /// Passed directly as the Social.LoadAchievements callback after a successful sign-in.
        /// </summary>
        public static event Action<IAchievement[]> OnAchievementsLoaded;
        /// <summary>
        /// A successful sign-in loads two leaderboards with this same callback, so subscribers get
        /// two calls, and the flag alone does not say which board finished.
        /// </summary>
        public static event Action<bool> OnLeaderboardScoresLoaded;

        /// <summary>
        /// The method name differs from its event's name; it raises OnBeforeGameLoad.
        /// </summary>
        public static void BeforeGameLoading()
        {
            OnBeforeGameLoad?.Invoke();
        }

        public static void GameLoaded()
        {
            OnGameLoaded?.Invoke();
        }

        public static void GameStarted()
        {
            OnGameStarted?.Invoke();
        }

        public static void RequestGameRestart()
        {
            OnRequestGameRestart?.Invoke();
        }

        public static void BeforeGameRestart()
        {
            OnBeforeGameRestart?.Invoke();
        }

        public static void GameRestarted()
        {
            OnGameRestarted?.Invoke();
        }

        public static void GamePaused()
        {
            OnGamePaused?.Invoke();
        }

        public static void BeforeGameResume()
        {
            OnBeforeGameResume?.Invoke();
        }

        public static void GameResumed()
        {
            OnGameResumed?.Invoke();
        }

        public static void BeforeVehicleReachedToOutputPoint(VehicleBase vehicle, LevelItemBase levelItem,
            bool isMatched)
        {
            OnBeforeVehicleReachedToOutputPoint?.Invoke(vehicle, levelItem, isMatched);
        }

        public static void VehicleReachedToOutputPoint(VehicleBase vehicle, LevelItemBase levelItem,
            bool isMatched)
        {
            OnVehicleReachedToOutputPoint?.Invoke(vehicle, levelItem, isMatched);
        }

        public static void SwitchToggled()
        {
            OnSwitchToggled?.Invoke();
        }

        public static void SpeedToggled(bool isFast)
        {
            OnSpeedToggled?.Invoke(isFast);
        }

        public static void GameEnd(GameResultType gameResultType, int starCount, int coinCount, int score)
        {
            OnGameEnd?.Invoke(gameResultType, starCount, coinCount, score);
        }

        public static void BeforeGameQuit()
        {
            OnBeforeGameQuit?.Invoke();
        }

        public static void GameQuit()
        {
            OnGameQuit?.Invoke();
        }

        public static void UiClicked()
        {
            OnUiClicked?.Invoke();
        }

        public static void PowerUpBought()
        {
            OnPowerUpBought?.Invoke();
        }

        public static void PowerUpBuyingError(string message)
        {
            OnPowerUpBuyingError?.Invoke(message);
        }

        public static void CoinCountChanged()
        {
            OnCoinCountChanged?.Invoke();
        }

        public static void GameSlowDownRequested()
        {
            OnGameSlowDownRequested?.Invoke();
        }

        public static void GameSlowDownStarted()
        {
            OnGameSlowDownStarted?.Invoke();
        }

        public static void GameSlowDownCompleted()
        {
            OnGameSlowDownCompleted?.Invoke();
        }

        public static void RewardAdLoaded()
        {
            OnRewardAdLoaded?.Invoke();
        }

        public static void RewardAdFailedToLoad()
        {
            OnRewardAdFailedToLoad?.Invoke();
        }

        public static void RewardAdClosed()
        {
            OnRewardAdClosed?.Invoke();
        }

        public static void ShowRewardAd()
        {
            OnShowRewardAd?.Invoke();
        }

        public static void RewardAdRewarded()
        {
            OnRewardAdRewarded?.Invoke();
        }

        public static void MenuPageChanged(MenuPage menuPage)
        {
            OnMenuPageChanged?.Invoke(menuPage);
        }

        public static void GameDataLoaded(GameData gameData)
        {
            OnGameDataLoaded?.Invoke(gameData);
        }

        /// <summary>
        /// isSucceed and silent become the two flags of OnUserSignedIn, in that order.
        /// </summary>
        public static void UserSignedIn(bool isSucceed, bool silent)
        {
            OnUserSignedIn?.Invoke(isSucceed, silent);
        }

        public static void UserSignedOut()
        {
            OnUserSignedOut?.Invoke();
        }

        /// <summary>
        /// Hands the Unity IAP store controller to subscribers; this class keeps no copy of it.
        /// </summary>
        public static void IAPManagerInitialized(IStoreController controller)
        {
            OnIAPManagerInitialized?.Invoke(controller);
        }

        public static void AdsDisabled()
        {
            OnAdsDisabled?.Invoke();
        }

        public static void AdsEnabled()
        {
            OnAdsEnabled?.Invoke();
        }

        public static void ResumeGameAfterTheGameOverPricePaid()
        {
            OnResumeGameAfterTheGameOverPricePaid?.Invoke();
        }

        public static void BeforeTutorialItemShow()
        {
            OnBeforeTutorialItemShow?.Invoke();
        }

        public static void AchievementsLoaded(IAchievement[] achievements)
        {
            OnAchievementsLoaded?.Invoke(achievements);
        }

        public static void LeaderboardScoresLoaded(bool succeed)
        {
            OnLeaderboardScoresLoaded?.Invoke(succeed);
        }
    }
}
