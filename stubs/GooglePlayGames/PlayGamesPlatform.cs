// Stand-in for Google Play Games (GooglePlayGames.PlayGamesPlatform): a local player signs in (or, with
// env PLAY_GAMES_OFFLINE=1/true, the service answers as if offline); achievements, scores and saved
// games are kept in memory for the run. Each request answers on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform, ILocalUser
    {
        private static PlayGamesPlatform _instance;

        private readonly Dictionary<string, double> _progress = new Dictionary<string, double>();
        private readonly Dictionary<string, long> _bestScores = new Dictionary<string, long>();
        private bool _authenticated;

        private PlayGamesPlatform()
        {
            SavedGame = new SavedGameClient(() => _authenticated);
        }

        public static PlayGamesPlatform Instance => _instance ?? (_instance = new PlayGamesPlatform());

        /// <summary>
        /// The configuration argument is ignored in this stub, while the real plugin keeps it for
        /// the client it builds; here the call only creates the shared instance.
        /// </summary>
        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            _instance = Instance;
        }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser => this;
        public bool authenticated => _authenticated;
        public SavedGameClient SavedGame { get; }

        public void Authenticate(Action<bool> callback)
        {
            UnityPlayer.NextFrame(() =>
            {
                string offline = Environment.GetEnvironmentVariable("PLAY_GAMES_OFFLINE");
                bool online = offline != "1" && !string.Equals(offline, "true", StringComparison.OrdinalIgnoreCase);
                if (online != _authenticated || !online)
                {
                    Debug.Log(online ? "[PlayGames] signed in as local player" : "[PlayGames] sign-in failed: service offline");
                }
                _authenticated = online;
                callback?.Invoke(online);
            });
        }

        public void SignOut()
        {
            if (_authenticated)
            {
                Debug.Log("[PlayGames] signed out");
            }
            _authenticated = false;
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Answer(achievementID, callback, () =>
            {
                double before;
                _progress.TryGetValue(achievementID, out before);
                _progress[achievementID] = Math.Max(before, Math.Min(100.0, progress));
                if (before < 100.0 && progress >= 100.0)
                {
                    Debug.Log("[PlayGames] achievement '" + achievementID + "' unlocked");
                }
            });
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            Answer(board, callback, () =>
            {
                long best;
                _bestScores[board] = _bestScores.TryGetValue(board, out best) ? Math.Max(best, score) : score;
                Debug.Log("[PlayGames] score " + score + " reported to '" + board + "'");
            });
        }

        /// <summary>The achievements reported in this run; none while signed out.</summary>
        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            UnityPlayer.NextFrame(() => callback?.Invoke(_authenticated
                ? _progress.Select(p => (IAchievement)new Achievement { id = p.Key, percentCompleted = p.Value }).ToArray()
                : new IAchievement[0]));
        }

        public ILeaderboard CreateLeaderboard() => new Leaderboard { Platform = this };

        /// <summary>
        /// This stub only writes a log line; the real plugin opens the achievements screen.
        /// </summary>
        public void ShowAchievementsUI()
        {
            var unlocked = _progress.Where(p => p.Value >= 100.0).Select(p => p.Key).ToArray();
            Debug.Log(!_authenticated ? "[PlayGames] achievements UI not shown: not signed in"
                : "[PlayGames] achievements UI: unlocked [" + string.Join(", ", unlocked) + "]");
        }

        public void ShowLeaderboardUI()
        {
            Debug.Log(!_authenticated ? "[PlayGames] leaderboard UI not shown: not signed in"
                : "[PlayGames] leaderboard UI: best scores [" + string.Join(", ", _bestScores.Select(s => s.Key + "=" + s.Value)) + "]");
        }

        // Next frame: records when signed in and the id is given, and answers whether it did.
        private void Answer(string id, Action<bool> callback, Action record)
        {
            UnityPlayer.NextFrame(() =>
            {
                bool ok = _authenticated && !string.IsNullOrEmpty(id);
                if (ok)
                {
                    record();
                }
                callback?.Invoke(ok);
            });
        }

        private class Achievement : IAchievement
        {
            public string id { get; set; }
            public double percentCompleted { get; set; }
        }

        private class Leaderboard : ILeaderboard
        {
            internal PlayGamesPlatform Platform;

            public string id { get; set; }

            /// <summary>
            /// Loads no scores in this stub and only reports whether the player is signed in; the
            /// real leaderboard fills in its scores.
            /// </summary>
            public void LoadScores(Action<bool> callback)
            {
                UnityPlayer.NextFrame(() => callback?.Invoke(Platform._authenticated));
            }
        }
    }
}
