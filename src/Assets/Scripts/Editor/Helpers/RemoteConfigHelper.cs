/*
 * Reads a level configuration stored as JSON under a remote settings key, through a lazily created
 * singleton, and falls back to the caller's default.
 */
using Assets.Scripts.Assets;
using UnityEngine;

namespace Assets.Scripts.Editor.Helpers
{
    public class RemoteConfigHelper
    {
        private static RemoteConfigHelper _instance;
        public static RemoteConfigHelper Instance => _instance ?? (_instance = new RemoteConfigHelper());

        public LevelRemoteConfig GetLevelRemoteConfig(string remoteConfigKey, LevelRemoteConfig defaultConfig)
        {
            var levelRemoteConfigJson = RemoteSettings.GetString(remoteConfigKey);
            if (!string.IsNullOrEmpty(levelRemoteConfigJson))
            {
                // A missing or empty value and JSON that fails to parse both return defaultConfig.
                // A successful parse yields a whole new object, not a merge into the default.
                try
                {
                    return JsonUtility.FromJson<LevelRemoteConfig>(levelRemoteConfigJson);
                }
                catch
                {
                    //nothing to do. We must return default config knowingly
                }
            }

            return defaultConfig;
        }
    }
}
