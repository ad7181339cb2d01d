using Assets.Scripts.Entities;
using Assets.Scripts.Helpers.Strategies;
using UnityEngine;

namespace Assets.Scripts.Helpers
{
    /// <summary>
    /// The game data is cached statically after the first load, so every caller shares one mutable
    /// GameData object.
    /// </summary>
    public class GameDataManager
    {
        private static GameDataManager _instance;
        private static GameData _gameDataInstance;
        private readonly ISaveLoadStrategy<GameData> _saveLoadStrategy = new SaveGameFreeSaveLoadStrategy();

        public void Save()
        {
            // Saves the game data in play, which a cloud load may have replaced, and caches it.
            _saveLoadStrategy.Save(_gameDataInstance = AppState.GameData);
        }

        public GameData GetGameData()
        {
            // Loading happens lazily once, and later calls return the same cached instance.
            return _gameDataInstance == null ? (_gameDataInstance = _saveLoadStrategy.Load()) : _gameDataInstance;
        }

        public static GameDataManager Instance => _instance ?? (_instance = new GameDataManager());
    }
}
