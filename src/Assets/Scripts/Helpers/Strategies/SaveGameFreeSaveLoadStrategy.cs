/*
 * Stores GameData under the fixed key "GameData" through the SaveGame library, serialised as JSON
 * and encoded. Load returns a fresh GameData when nothing comes back.
 */
using Assets.Scripts.Entities;
using BayatGames.SaveGameFree;
using BayatGames.SaveGameFree.Encoders;
using BayatGames.SaveGameFree.Serializers;

namespace Assets.Scripts.Helpers.Strategies
{
    public class SaveGameFreeSaveLoadStrategy : ISaveLoadStrategy<GameData>
    {
        /// <summary>
        /// These are static library settings, so creating any instance changes them for every
        /// SaveGame call in the process.
        /// </summary>
        public SaveGameFreeSaveLoadStrategy()
        {
            SaveGame.Serializer = new SaveGameJsonSerializer();
            SaveGame.Encoder = new SaveGameSimpleEncoder();
            SaveGame.Encode = true;
        }

        public void Save(GameData data)
        {
            SaveGame.Save("GameData", data);
        }

        public GameData Load()
        {
            var loadGameData = SaveGame.Load<GameData>("GameData");
            return loadGameData != null ? loadGameData : new GameData();
        }
    }
}
