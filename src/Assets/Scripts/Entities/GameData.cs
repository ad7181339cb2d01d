/*
 * Holds the player's saved progress, which is the ads flag, coins, power-up stock and per-level
 * best results, and merges each new level result into it so a replay keeps the higher stars and
 * score. Classic results live in CompletedClassicLevels.Results, an array indexed by level.
 * SetCompletedLevel seeds a private dictionary from that array on its first call, updates the
 * dictionary and rebuilds the array from it. Endless results sit in a three-slot array.
 * GetLevelResult reads these arrays by position and returns null for unplayed slots. Languages is
 * an editor asset of UI strings, and LevelResult is the serializable star and score pair.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Helpers;
using UnityEngine;

namespace Assets.Scripts.Entities
{
    [System.Serializable]
    public class GameData
    {
        public bool IsAdsDisabled;
        /// <summary>
        /// Starting balance of 300 coins for a newly constructed GameData.
        /// </summary>
        public int CoinCount = 300;
        /// <summary>
        /// Starting power-up stock: two each of repair, speed-up and slow-down, and one of
        /// additional time.
        /// </summary>
        public PowerUpsStruct EarnedPowerUps = new PowerUpsStruct { VehicleRepair = 2, VehicleSpeedUp = 2, GameSlowDown = 2, AdditionalTime = 1 };
        public LevelResultGroup CompletedClassicLevels;
        /// <summary>
        /// Fixed at three slots, so SetCompletedLevel and GetLevelResult work with Endless indices
        /// 0 to 2.
        /// </summary>
        public LevelResult[] CompletedEndlessLevels = new LevelResult[3];
        /// <summary>
        /// Working copy of the classic results keyed by level index, from which SetCompletedLevel
        /// rebuilds Results after each update.
        /// </summary>
        private readonly Dictionary<int, LevelResult> _completedClassicLevels = new Dictionary<int, LevelResult>();

        /// <summary>
        /// üzerinde bulunulan level type'a ait unlock edilmiş level id'sini donderir
        /// </summary>
        /// <param name="levelType">level type</param>
        /// <returns></returns>
        public int GetUnlockedLevelIndex(LevelType levelType)
        {
            // Only Classic stores an unlocked index; any other level type reports 0.
            switch (levelType)
            {
                case LevelType.Classic:
                    return CompletedClassicLevels.UnlockedLevelIndex;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Belirtilen level type'daki unlock edilmiş level id'sini set eder
        /// </summary>
        /// <param name="levelType">level type</param>
        /// <param name="levelIndex">unlock edilmiş leveline id'si</param>
        public void SetUnlockedLevelIndex(LevelType levelType, int levelIndex)
        {
            // Other level types have no stored unlocked index, so the call does nothing for them.
            switch (levelType)
            {
                case LevelType.Classic:
                    CompletedClassicLevels.UnlockedLevelIndex = levelIndex;
                    break;
            }
        }

        /// <summary>
        /// Set Completed Level
        /// </summary>
        /// <param name="levelIndex"></param>
        /// <param name="levelType">Level Type</param>
        /// <param name="levelResult"></param>
        public void SetCompletedLevel(int levelIndex, LevelType levelType, LevelResult levelResult)
        {
            if (levelType == LevelType.Classic)
            {
                LevelResult[] results = CompletedClassicLevels.Results;

                // Seeds the map from saved results, treating each array position as its level
                // index and skipping unplayed (null) positions. This runs only once per GameData
                // instance, so later external changes to Results are not picked up.
                if (results != null && _completedClassicLevels.Count == 0)
                    for (int i = 0; i < results.Length; i++)
                    {
                        if (results[i] != null) _completedClassicLevels.Add(i, results[i]);
                    }

                // daha önce oynanmışsa best score ve star tut
                if (_completedClassicLevels.ContainsKey(levelIndex))
                {
                    // Star and Score are maximised independently: an old 3 stars / 500 and a new 2
                    // stars / 800 give 3 stars / 800. The passed levelResult object is changed in
                    // place and becomes the stored entry.
                    LevelResult previousLevelResult = _completedClassicLevels[levelIndex];
                    levelResult.Star = Mathf.Max(previousLevelResult.Star, levelResult.Star);
                    levelResult.Score = Mathf.Max(previousLevelResult.Score, levelResult.Score);

                    _completedClassicLevels[levelIndex] = levelResult;
                }
                else
                {
                    _completedClassicLevels.Add(levelIndex, levelResult);
                }

                // Rebuilds the array with each result at its level index, since GetLevelResult reads
                // it by position. A level not completed yet stays null; for example, completing
                // level 2 before 1 gives Results = [r0, null, r2].
                int[] keys = _completedClassicLevels.Keys.ToArray();
                int keyCount = keys.Length;
                // The array is sized by the highest key rather than the key count, so any gaps
                // stay null. keys is never empty here because levelIndex was added just above.
                results = new LevelResult[keys.Max() + 1];
                for (int i = 0; i < keyCount; i++)
                {
                    results[keys[i]] = _completedClassicLevels[keys[i]];
                }

                CompletedClassicLevels.Results = results;
            }
            else if (levelType == LevelType.Endless)
            {
                LevelResult completedLevelResult = CompletedEndlessLevels[levelIndex];

                // A null slot means the level was never finished, so ?? 0 treats the previous best
                // as zero stars and zero score. The passed object is changed in place and stored,
                // as in the Classic branch.
                levelResult.Score = Mathf.Max(completedLevelResult?.Score ?? 0, levelResult.Score);
                levelResult.Star = Mathf.Max(completedLevelResult?.Star ?? 0, levelResult.Star);

                CompletedEndlessLevels[levelIndex] = levelResult;
            }
        }

        /// <summary>
        /// Belirtilen level type ve index'deki tamamlanmış bölümün sonucunu düner
        /// </summary>
        /// <param name="levelIndex">Level index</param>
        /// <param name="levelType">level type</param>
        /// <returns>Belirtilen indexdeki tamamlanmış bölümün sonucu yoksa null döner</returns>
        public LevelResult GetLevelResult(int levelIndex, LevelType levelType)
        {
            if (levelType == LevelType.Classic)
            {
                if (CompletedClassicLevels.Results == null)
                    return null;

                int completedClassicLevelCount = CompletedClassicLevels.Results.Length;
                // An index past the end of Results means that level has no result yet. For
                // example, Results of length 3 with levelIndex 5 returns null.
                return levelIndex <= completedClassicLevelCount - 1 ? CompletedClassicLevels.Results[levelIndex] : null;
            }
            else
            {
                // Every non-Classic type reads the Endless array directly, and an unplayed slot
                // returns null.
                return CompletedEndlessLevels[levelIndex];
            }
        }
    }

    /// <summary>
    /// Editor-created asset holding one language's UI text. Each field's default is the English
    /// string, which the asset's Inspector values replace.
    /// </summary>
    [CreateAssetMenu(fileName = "Language", menuName = "Language")]
    public class Languages : ScriptableObject
    {
        [Header("Dil Resmi")]
        public Sprite LanguageImage;

        [Header("Dil Adı")]
        public string LanguageName = "English";

        [Header("Dil ID'si (Örnek: en, tr...)")]
        public string LanguageId = "en";

        [Header("Çeviriler")]
        public string Play = "Play";
        public string TapToPlay = "TAP TO PLAY";
        public string Back = "Back";
        public string Cancel = "Cancel";
        public string SignIn = "Sign In";
        public string Sound = "Sound";
        public string HdEffects = "HD Effects";
        public string Ok = "Ok";
        public string DontHaveEnoughCoins = "Don't Have Enough Coins";
        /// <summary>
        /// {0} is a composite-format placeholder, so a translation must keep it.
        /// </summary>
        public string Score = "Score: {0}";
        public string XCoins = "{0} coins";
        /// <summary>
        /// TextArea only gives the Inspector a multi-line edit box; the stored value is a plain
        /// string like XCoins.
        /// </summary>
        [TextArea]
        public string XCoinsMultiline = "{0} coins";
        public string NextLevel = "Next Level";
        public string GameOver = "Game Over";
        public string GamePaused = "Game Paused";
        public string GameComplete = "Game Complete";
        public string ShouldSignInToPerformThisOperation = "You should \"Sign In\" to perform this operation";
        public string DoYouWantToQuit = "Do you want to Quit?";
        public string Yes = "Yes";
        public string No = "No";
        public string Restart = "Restart";
        public string Resume = "Resume";
        public string RestorePurchases = "Restore Purchases";
        public string PleaseWait = "Please wait...";
        public string PaymentError = "Payment not succeed. Reason: {0}";
        public string GotIt = "Got it";
        public string RestoreSucceed = "Previously bought products successfully restored";
        public string RestoreError = "Restore could not complete";
        public string Loading = "LOADING";
        public string LoginError = "There was an error while log-in, please check your internet connection and try again";

        public string HomeMenu = "Home Menu";
        public string Options = "Options";
        public string LevelSelectionButton = "Levels";
        public string EndlessGameButton = "Endless";

        [TextArea]
        public string RemoveAds = "Remove Ads";
        [TextArea]
        public string CloudSync = "Save/Load";

        [TextArea]
        public string BasicTutorialMountain = "basic tutorial 1 text";
        [TextArea]
        public string BasicTutorialSwitcher = "basic tutorial 2 text";
        [TextArea]
        public string BasicTutorialSlowDown = "basic tutorial 3 text";
        [TextArea]
        public string BasicTutorialSpeedUp = "basic tutorial 4 text";
        [TextArea]
        public string BasicTutorialPackages = "basic tutorial 5 text";
    }

    /// <summary>
    /// One stored result per level; SetCompletedLevel merges Star and Score as separate maxima.
    /// </summary>
    [System.Serializable]
    public class LevelResult
    {
        public int Star;
        public int Score;
    }
}
