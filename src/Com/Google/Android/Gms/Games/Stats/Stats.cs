/*
 * Exposes loadPlayerStats, which takes an API client and a flag and returns a pending result typed
 * to the load-player-stats result object.
 */
namespace Com.Google.Android.Gms.Games.Stats {
public interface Stats  /* scoped from com.google.android.gms.games.stats.Stats */ {

    global::Com.Google.Android.Gms.Common.Api.PendingResult<global::Com.Google.Android.Gms.Games.Stats.Stats_LoadPlayerStatsResultObject> loadPlayerStats(global::Com.Google.Android.Gms.Common.Api.GoogleApiClient arg_GoogleApiClient_1, bool arg_bool_2);
} // class Stats
} // namespace Com.Google.Android.Gms.Games.Stats
