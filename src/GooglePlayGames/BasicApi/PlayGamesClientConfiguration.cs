/*
 * Enums and a delegate for configuring Play Games. They cover leaderboard queries (collection,
 * time span, start position), popup gravity, video capture mode, quality and overlay state, and
 * cache-or-network data sources. InvitationReceivedDelegate passes an invitation and an
 * auto-accept flag.
 */
using GooglePlayGames.BasicApi.Multiplayer;
using UnityEngine;

namespace GooglePlayGames.BasicApi
{
    public enum LeaderboardCollection
    {
        Public = 1,
        Social = 2
    }

    public enum LeaderboardTimeSpan
    {
        Daily = 1,
        Weekly = 2,
        AllTime = 3
    }

    public enum LeaderboardStart
    {
        TopScores = 1,
        PlayerCentered = 2
    }

    public enum Gravity
    {
        /// <summary>
        /// Values mirror Android's Gravity constants.
        /// </summary>
        TOP = 48,
        BOTTOM = 80,
        LEFT = 3,
        RIGHT = 5,
        CENTER_HORIZONTAL = 1,
    }

    public enum VideoCaptureMode
    {
        /// <summary>
        /// Unknown is -1, so 0 remains a valid capture mode.
        /// </summary>
        Unknown = -1,
        File = 0,
        Stream = 1
    }

    public enum VideoQualityLevel
    {
        Unknown = -1,
        SD = 0,
        HD = 1,
        XHD = 2,
        FullHD = 3
    }

    public enum VideoCaptureOverlayState
    {
        Unknown = -1,
        Shown = 1,
        Started = 2,
        Stopped = 3,
        Dismissed = 4
    }

    public enum DataSource
    {
        ReadCacheOrNetwork = 0,
        ReadNetworkOnly = 1
    }

    public delegate void InvitationReceivedDelegate(
        Invitation invitation, bool shouldAutoAccept);
}
