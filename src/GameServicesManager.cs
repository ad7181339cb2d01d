/*
 * Signs in to Google Play Games, unlocks the login achievement and loads achievements and two
 * leaderboards, then syncs AppState.GameData with one Play Games saved-game snapshot. Load and
 * save share one path: Sync records the mode in isSaving and opens the snapshot, and
 * SaveGameOpened then either commits the serialized data or reads the stored bytes.
 * OnReadFromCloud deserializes those bytes through a binder that limits which types can be
 * created. Results reach the rest of the game through EventBus.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Assets.Scripts;
using Assets.Scripts.Entities;
using Assets.Scripts.Helpers;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GameServicesManager
{
    /// <summary>
    /// Read when the snapshot open finishes, so it holds the mode of the most recent Sync call.
    /// </summary>
    private bool isSaving;

    private static GameServicesManager _instance;

    public static GameServicesManager Instance => _instance ?? (_instance = new GameServicesManager());

    public void SignIn(bool silent = true)
    {
        // Select the Play Games platform as our social platform implementation
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
            .Build();

        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.Activate();

        // Authenticate and register a ProcessAuthentication callback
        // This call needs to be made before we can proceed to other calls in the Social API
        Social.localUser.Authenticate((bool success) =>
        {
            // Raised for failures too, and before any achievement or leaderboard call; silent is
            // only passed on to this event.
            EventBus.UserSignedIn(success, silent);

            if (success)
            {
                // Unlock the first achievement
                Social.ReportProgress(GPGSIds.achievement_login, 100.0f, (_) => { });
                Social.LoadAchievements(EventBus.AchievementsLoaded);

                var topScoreLeaderboard = Social.CreateLeaderboard();
                var packageComboLeaderboard = Social.CreateLeaderboard();

                topScoreLeaderboard.id = GPGSIds.leaderboard_top_score; //unique leaderboardid number for a leader                                       
                // Both leaderboards report through the same callback, so it fires twice for each
                // successful sign-in.
                topScoreLeaderboard.LoadScores(EventBus.LeaderboardScoresLoaded); // call the function to load the leadboard, the parameter matches authenticate callback

                packageComboLeaderboard.id = GPGSIds.leaderboard_package_combo; //unique id number for a leader                                       
                packageComboLeaderboard.LoadScores(EventBus.LeaderboardScoresLoaded);
            }
        });
    }

    public void SignOut()
    {
        PlayGamesPlatform.Instance.SignOut();
    }

    public void LoadCloudData()
    {
        Sync(save: false);
    }

    public void SaveCloudData()
    {
        Sync(save: true);
    }

    private void Sync(bool save)
    {
        // Without an authenticated user nothing happens, and no callback or event follows.
        if (Social.localUser.authenticated)
        {
            isSaving = save;
            var googlePlayGames = (PlayGamesPlatform) Social.Active;
            // The same snapshot name serves both loading and saving, and conflicts are settled by
            // keeping the most recently saved copy.
            googlePlayGames.SavedGame.OpenWithAutomaticConflictResolution("CargoMania",
                DataSource.ReadCacheOrNetwork,
                ConflictResolutionStrategy.UseMostRecentlySaved, SaveGameOpened);
        }
    }

    private void SaveGameOpened(SavedGameRequestStatus status, ISavedGameMetadata meta)
    {
        // A failed open is dropped without any log or event, in both modes.
        if (status == SavedGameRequestStatus.Success)
        {
            if (isSaving)
            {
                var binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                var memoryStream = new MemoryStream();
                // The whole AppState.GameData object graph is written with BinaryFormatter, and
                // the description records the local save time.
                binaryFormatter.Serialize(memoryStream, AppState.GameData);

                var bytes = memoryStream.ToArray();

                var update = new SavedGameMetadataUpdate.Builder()
                    .WithUpdatedDescription("Saved At: " + DateTime.Now)
                    .Build();

                var googlePlayGames = (PlayGamesPlatform) Social.Active;
                googlePlayGames.SavedGame.CommitUpdate(meta, update, bytes, OnSaveToCloud);
            }
            else
            {
                var googlePlayGames = (PlayGamesPlatform) Social.Active;
                googlePlayGames.SavedGame.ReadBinaryData(meta, OnReadFromCloud);
            }
        }
    }

    private void OnReadFromCloud(SavedGameRequestStatus status, byte[] data)
    {
        // the data is loaded from the cloud; a snapshot that was never saved holds no bytes
        if (status == SavedGameRequestStatus.Success && data.Length > 0)
        {
            var binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            // The binder throws SerializationException for any type it does not allow, and nothing
            // here catches it, so AppState.GameData stays unchanged in that case.
            binaryFormatter.Binder = new GameDataSerializationBinder();
            var memoryStream = new MemoryStream(data);
            // Replaces AppState.GameData wholesale; local storage is rewritten only when
            // GameDataManager.Save next runs, since it stores AppState.GameData.
            AppState.GameData = (GameData) binaryFormatter.Deserialize(memoryStream);
            EventBus.GameDataLoaded(AppState.GameData);
        }
    }

    private void OnSaveToCloud(SavedGameRequestStatus status, ISavedGameMetadata metadata)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            Debug.Log("GameData saved to the google cloud successfully");
        }
        else
        {
            Debug.LogError("GameData failed to save");
        }
    }

    // Only lets the game's own types, enums, primitives and generic collections be restored from cloud data
    private sealed class GameDataSerializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // With false, Type.GetType returns null instead of throwing when the name cannot be
            // resolved, and that case falls through to the exception.
            var type = Type.GetType(typeName + ", " + assemblyName, false);

            if (type != null && IsAllowed(type))
                return type;

            throw new SerializationException("Unexpected type in saved game data: " + typeName);
        }

        private static bool IsAllowed(Type type)
        {
            // Arrays are judged by their element type, so GameData[] or int[][] pass while
            // object[] fails.
            if (type.IsArray)
                return IsAllowed(type.GetElementType());

            if (type.IsGenericType)
            {
                var definition = type.GetGenericTypeDefinition();
                // A generic type needs a definition from the game's assembly, from
                // System.Collections.Generic or Nullable<>, and every type argument must pass too;
                // for example, List<int> passes, while List<object> fails on its argument.
                if (definition.Assembly != typeof(GameData).Assembly &&
                    definition.Namespace != "System.Collections.Generic" &&
                    definition != typeof(Nullable<>))
                    return false;

                return type.GetGenericArguments().All(IsAllowed);
            }

            // A non-generic type passes if it comes from the assembly holding GameData or is a
            // primitive, an enum, string, decimal or DateTime; TimeSpan or object, for example,
            // fail.
            return type.Assembly == typeof(GameData).Assembly
                   || type.IsPrimitive
                   || type.IsEnum
                   || type == typeof(string)
                   || type == typeof(decimal)
                   || type == typeof(DateTime);
        }
    }
}
