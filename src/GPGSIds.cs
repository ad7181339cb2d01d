/*
 * Named string constants for achievement and leaderboard identifiers, so code can refer to each
 * one by field instead of repeating the literal. The constants are compile-time values, so any
 * code that reads them takes the value at build time.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Events;
using GooglePlayGames.BasicApi.Multiplayer;
using UnityEngine;
using GooglePlayGames.BasicApi.SavedGame;


public static class GPGSIds
{
    public const string achievement_junior_deliverer = "ACHIEVEMENT_JUNIOR_DELIVERER_ID";
    public const string leaderboard_package_combo = "LEADERBOARD_PACKAGE_COMBO_ID";
    public const string achievement_medior_deliverer = "ACHIEVEMENT_MEDIOR_DELIVERER_ID";
    public const string leaderboard_top_score = "LEADERBOARD_TOP_SCORE_ID";
    public const string achievement_lead_deliverer = "ACHIEVEMENT_LEAD_DELIVERER_ID";
    public const string achievement_login = "ACHIEVEMENT_LOGIN_ID";
    public const string achievement_finish_tutorial = "ACHIEVEMENT_FINISH_TUTORIAL_ID";
    public const string achievement_senior_deliverer = "ACHIEVEMENT_SENIOR_DELIVERER_ID";
    public const string achievement_finish_first_level = "ACHIEVEMENT_FINISH_FIRST_LEVEL_ID";
}
