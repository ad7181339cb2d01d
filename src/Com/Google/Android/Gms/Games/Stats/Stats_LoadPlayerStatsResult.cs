/*
 * Extends Result, so callers get a status alongside the player stats.
 */
namespace Com.Google.Android.Gms.Games.Stats {
public interface Stats_LoadPlayerStatsResult : global::Com.Google.Android.Gms.Common.Api.Result {

    global::Com.Google.Android.Gms.Games.Stats.PlayerStats getPlayerStats();
} // class Stats_LoadPlayerStatsResult
} // namespace Com.Google.Android.Gms.Games.Stats
