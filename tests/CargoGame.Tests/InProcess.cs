using System;
using System.IO;
using Assets.Scripts.Entities;
using Assets.Scripts.Helpers.Strategies;

namespace CargoGame.Tests
{
    /// <summary>The game's own save code, run in the test process against a player's data folder.</summary>
    internal static class InProcess
    {
        public static void SaveGameData(string dataPath, GameData data)
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath);
            new SaveGameFreeSaveLoadStrategy().Save(data);
        }

        /// <summary>The PlayerPrefs of a player who took today's daily gift already.</summary>
        public static void GiftTakenToday(string dataPath)
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            File.WriteAllText(Path.Combine(dataPath, "PlayerPrefs.json"),
                "{\"Strings\": {\"LastDailyGiftEarningTime\": \"" + now + "\"}}");
        }

        public static GameData LoadGameData(string dataPath)
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath);
            return new SaveGameFreeSaveLoadStrategy().Load();
        }
    }
}
