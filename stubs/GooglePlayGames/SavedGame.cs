// Stand-in for Google Play Games saved games (GooglePlayGames.BasicApi.SavedGame): snapshots kept in
// memory by name for the run; each request answers on the next frame and is refused when signed out.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum ConflictResolutionStrategy
    {
        UseOriginal, UseMostRecentlySaved
    }

    public enum SavedGameRequestStatus
    {
        Success = 1, AuthenticationError = -3, BadInputError = -4
    }

    public interface ISavedGameMetadata
    {
        bool IsOpen { get; }
        string Filename { get; }
    }

    public struct SavedGameMetadataUpdate
    {
        public string UpdatedDescription { get; private set; }

        public class Builder
        {
            private string _description;

            public Builder WithUpdatedDescription(string description)
            {
                _description = description;
                return this;
            }

            public SavedGameMetadataUpdate Build() => new SavedGameMetadataUpdate { UpdatedDescription = _description };
        }
    }

    public class SavedGameClient
    {
        private readonly Dictionary<string, Snapshot> _saved = new Dictionary<string, Snapshot>();
        private readonly Func<bool> _signedIn;

        internal SavedGameClient(Func<bool> signedIn)
        {
            _signedIn = signedIn;
        }

        public void OpenWithAutomaticConflictResolution(string filename, DataSource source,
            ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            Answer(callback, () =>
            {
                if (string.IsNullOrEmpty(filename))
                {
                    return null;
                }
                Snapshot saved;
                _saved.TryGetValue(filename, out saved);
                return new Snapshot { Filename = filename, IsOpen = true, Data = saved?.Data };
            });
        }

        /// <summary>Writes the data and closes the snapshot given; it must be opened again to be used.</summary>
        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate update, byte[] data,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            Answer(callback, () =>
            {
                var open = metadata as Snapshot;
                if (open == null || !open.IsOpen || data == null)
                {
                    return null;
                }
                open.IsOpen = false;
                var saved = new Snapshot { Filename = open.Filename, Data = (byte[])data.Clone() };
                _saved[saved.Filename] = saved;
                Debug.Log("[PlayGames] cloud save '" + saved.Filename + "' written (" + data.Length + " bytes) " + update.UpdatedDescription);
                return saved;
            });
        }

        /// <summary>A snapshot never written reads as no bytes at all, as on the real service.</summary>
        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> callback)
        {
            Answer(callback, () =>
            {
                var open = metadata as Snapshot;
                if (open == null || !open.IsOpen)
                {
                    return null;
                }
                var data = open.Data ?? new byte[0];
                Debug.Log("[PlayGames] cloud save '" + open.Filename + "' read (" + data.Length + " bytes)");
                return (byte[])data.Clone();
            });
        }

        // Next frame: AuthenticationError when signed out, BadInputError when the work yields null.
        private void Answer<T>(Action<SavedGameRequestStatus, T> callback, Func<T> work) where T : class
        {
            UnityPlayer.NextFrame(() =>
            {
                T result = _signedIn() ? work() : null;
                callback?.Invoke(result != null ? SavedGameRequestStatus.Success
                    : _signedIn() ? SavedGameRequestStatus.BadInputError : SavedGameRequestStatus.AuthenticationError, result);
            });
        }

        private class Snapshot : ISavedGameMetadata
        {
            public bool IsOpen { get; set; }
            public string Filename { get; set; }
            public byte[] Data;
        }
    }
}
