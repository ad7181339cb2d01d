/*
 * Persists GameData as indented JSON in game-data.json under the app's persistent data path. Load
 * returns a fresh GameData when no file exists.
 */
using System.IO;
using Assets.Scripts.Entities;
using UnityEngine;

namespace Assets.Scripts.Helpers.Strategies
{
    public class BasicSaveLoadStrategy : ISaveLoadStrategy<GameData>
    {
        private static string SavePath
        {
            get { return Path.Combine(Application.persistentDataPath, "game-data.json"); }
        }

        public void Save(GameData data)
        {
            File.WriteAllText(SavePath, JsonUtility.ToJson(data, true));
        }

        public GameData Load()
        {
            // Read and JSON parse exceptions are not caught here, so they reach the caller.
            if (File.Exists(SavePath)) return JsonUtility.FromJson<GameData>(File.ReadAllText(SavePath));
            return new GameData();
        }
    }
}
