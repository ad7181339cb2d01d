using System;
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

        public static GameData LoadGameData(string dataPath)
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath);
            return new SaveGameFreeSaveLoadStrategy().Load();
        }
    }
}
