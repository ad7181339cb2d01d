using UnityEngine;

namespace BayatGames.SaveGameFree
{
    /// <summary>
    /// Save Directory Paths
    /// </summary>
    public enum SaveGamePath
    {
        /// <summary>
        /// <see cref="Application.persistentDataPath"/>
        /// </summary>
        PersistentDataPath,
        /// <summary>
        /// <see cref="Application.dataPath"/>
        /// </summary>
        DataPath
    }
}
