/*
 * Holds game-wide state as static fields in a struct that is never instantiated, so every scene
 * and manager reads and writes the same values. AppController fills in the scene, menu page, level
 * label and game data, and AdsManager reads them to decide when ads may show and records the
 * reward-ad status here.
 */
using Assets.Scripts.Entities;
using Assets.Scripts.Helpers;

namespace Assets.Scripts
{
    public struct AppState
    {
        public static bool IsGamePlaying;

        /// <summary>
        /// Package count on the scene
        /// </summary>
        public static int CreatedPackageCount;

        public static int TotalPackageCount;
        public static int TotalIncomingPackageCount;

        /// <summary>
        /// Reached package count to the target
        /// </summary>
        public static float ReachedPackageCount;

        /// <summary>
        /// Right packages count of the reached packages
        /// </summary>
        public static float ReachedRightPackageCount;

        public static int StationCount;
        public static bool IsSpeedUp;
        public static bool IsGameSlowDown;
        public static MenuPage ActiveMenuPage;
        public static bool IsTutorialScene;
        /// <summary>
        /// -1 means no level has been loaded yet; AdsManager compares this value against its ad
        /// threshold.
        /// </summary>
        public static int LastLoadedLevelOrder = -1;
        /// <summary>
        /// Starts as an empty GameData; AppController replaces it with loaded or saved data.
        /// </summary>
        public static GameData GameData = new GameData();
        public static bool IsFirstLoad = true;
        public static string LevelLabel;
        /// <summary>
        /// AdsManager sets this when a reward ad loads and clears it on a new request or a close.
        /// </summary>
        public static bool IsRewardAdLoaded = false;
        /// <summary>
        /// Set only by AdsManager's rewarded callback and cleared before each reward ad is shown or
        /// loaded.
        /// </summary>
        public static bool IsRewardAdRewarded = false;
        public static Languages Translate;
        public static float SpeedUpTime;
        public static int TotalLevelCount = 0;
        public static LevelType CurrentLevelType = LevelType.Classic;
        public static int LevelSelectionMenuCurrentPage = 1;
        public static int LevelSelectionMenuPageCount = 1;
        public static float TotalGameTime;
        public static string LoadedScene;
        public static bool IsEndlessGame;
        public static bool IsGameOverOfferUsed;
        /// <summary>
        /// The minimum number of seconds between interstitials; AppController can replace the
        /// default of 120 with a remote setting.
        /// </summary>
        public static int InterstitialAdFrequencyCapping = 120;
    }
}
