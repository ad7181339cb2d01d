using System;

namespace GooglePlayGames
{
    /// <summary>
    /// Reports progress for an id, with a boolean callback.
    /// </summary>
    internal delegate void ReportProgress(string id, double progress, Action<bool> callback);
}
