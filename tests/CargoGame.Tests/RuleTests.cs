/*
 * Runs the game's rules as xUnit tests against the game's own static helpers and managers: the
 * vehicle-count, star, coin, score and offer calculators; save data and its storage; road geometry
 * and vehicle movement; gifts, power-ups and languages; the cloud-data type binder; and remote
 * level settings. The static constructor sets up state shared by every test: a remote settings
 * file, a GameConfig with two languages, and the current translation. The instance constructor
 * runs before each test and resets the shared AppState fields. It also points persistent storage
 * at a new empty folder, so no test sees another's coins, flags or saves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Reflection;
using Assets.Scripts;
using Assets.Scripts.Assets;
using Assets.Scripts.Editor.Helpers;
using Assets.Scripts.Entities;
using Assets.Scripts.Helpers;
using Assets.Scripts.Helpers.Strategies;
using UnityEngine;
using Xunit;

namespace CargoGame.Tests
{
    /// <summary>The rules the game rests on, run in the test process against the game's own classes.</summary>
    public class RuleTests
    {
        static RuleTests()
        {
            // Writes the remote settings file. "Broken" holds a string that is cut-off JSON rather
            // than an object, "Good" holds a full object, and "Missing" is left out, so the last
            // test can check all three cases.
            var folder = Directory.CreateTempSubdirectory("cargo-rules-").FullName;
            var remote = Path.Combine(folder, "remote.json");
            File.WriteAllText(remote, "{\"Broken\": \"{\\\"Duration\\\": \", \"Good\": {\"Duration\": 7, \"VehicleSpeed\": 2}}");
            Environment.SetEnvironmentVariable("UNITY_REMOTE_SETTINGS", remote);

            // The two language assets are given to a GameConfig; the language test expects
            // toggling to move between exactly these two.
            var config = ScriptableObject.CreateInstance<GameConfig>();
            var english = ScriptableObject.CreateInstance<Languages>();
            var turkish = ScriptableObject.CreateInstance<Languages>();
            turkish.LanguageId = "tr";
            config.Languages = new[] { english, turkish };
            AppState.Translate = english;
        }

        public RuleTests()
        {
            // xUnit makes a new instance for each test, so this runs before every test. A fresh
            // folder means saves start with no file, and resetting the static AppState flags stops
            // one test's coins or offer state from leaking into the next.
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory("cargo-rules-").FullName);
            AppState.GameData = new GameData();
            AppState.IsGameOverOfferUsed = false;
            AppState.IsGameSlowDown = false;
        }

        [Fact]
        public void IncomingVehiclesFollowTheGapAndItsShrinking()
        {
            // Adding the last three arguments lowers the count from 6 to 5 for the same first
            // three.
            Assert.Equal(6, Calculator.CalculateIncomingVehicleCount(20, 1.5f, 5f));
            Assert.Equal(5, Calculator.CalculateIncomingVehicleCount(20, 1.5f, 5f, 3f, 30, 1f));
            Assert.Equal(11, Calculator.CalculateIncomingVehicleCount(20, 1f, 4f, 1f, 5, 1f));
            // A zero third argument throws a plain Exception; Assert.Throws needs that exact type,
            // so a subclass would fail the test.
            Assert.Throws<Exception>(() => Calculator.CalculateIncomingVehicleCount(20, 1f, 0f));
        }

        [Fact]
        public void StarsNeedEveryPackageUpToTenAndAllowThreeMissesAbove()
        {
            // With ten packages, a single miss (9 of 10) already gives no stars.
            Assert.Equal(3, Calculator.CalculateStarCount(10, 10));
            Assert.Equal(0, Calculator.CalculateStarCount(10, 9));
            Assert.Equal(3, Calculator.CalculateStarCount(20, 20));
            // Above ten, two misses (18 of 20) still give one star, and a third miss (17) gives
            // none.
            Assert.Equal(1, Calculator.CalculateStarCount(20, 18));
            Assert.Equal(0, Calculator.CalculateStarCount(20, 17));
        }

        [Fact]
        public void NewChanceIsOfferedOnceToAPlayerWhoCanPayAndGotFarEnough()
        {
            // When the first flag is false, the second argument decides the result: 50 shows the
            // offer and 49 does not.
            Assert.True(Calculator.ShouldDisplayNewChanceOffer(false, 50, false, 5, 10));
            Assert.False(Calculator.ShouldDisplayNewChanceOffer(false, 49, false, 5, 10));
            // When the first flag is true, 5 of 10 shows the offer, 4 of 10 does not, and 10 of 10
            // does not either.
            Assert.True(Calculator.ShouldDisplayNewChanceOffer(true, 0, false, 5, 10));
            Assert.False(Calculator.ShouldDisplayNewChanceOffer(true, 0, false, 4, 10));
            Assert.False(Calculator.ShouldDisplayNewChanceOffer(true, 0, false, 10, 10));
            Assert.True(Calculator.ShouldDisplayNewChanceOffer(true, 0, true, 0, 1));

            // Once the offer has been used, it stays hidden even with the most favourable
            // arguments.
            AppState.IsGameOverOfferUsed = true;
            Assert.False(Calculator.ShouldDisplayNewChanceOffer(true, 500, true, 0, 1));
        }

        [Fact]
        public void CoinsScoreNextLevelAndSlowDownFollowTheirRules()
        {
            Assert.Equal(0, Calculator.CalculateCoinCount(10, 0));
            Assert.Equal(50, Calculator.CalculateCoinCount(3, 3));
            Assert.Equal(120, Calculator.CalculateCoinCount(20, 3));

            Assert.True(Calculator.HasNextLevel(3, 10, 4));
            Assert.False(Calculator.HasNextLevel(4, 10, 4));
            Assert.False(Calculator.HasNextLevel(9, 10, 12));

            Assert.Equal(0, Calculator.CalculateLevelScore(2, 0f, 10f, 5, 1f, 0));
            Assert.Equal(90, Calculator.CalculateLevelScore(2, 5f, 10f, 5, 1f, 3));

            // Slowing the game down needs at least 50 coins and no slowdown already running; 50
            // coins pass and 49 fail.
            AppState.GameData.CoinCount = 50;
            Assert.True(Calculator.CanGameSlowDown());
            AppState.IsGameSlowDown = true;
            Assert.False(Calculator.CanGameSlowDown());
            AppState.IsGameSlowDown = false;
            AppState.GameData.CoinCount = 49;
            Assert.False(Calculator.CanGameSlowDown());
        }

        [Fact]
        public void GameDataKeepsTheBestStarAndScoreOfEachLevelAndEndlessSlot()
        {
            var data = new GameData();
            data.SetCompletedLevel(0, LevelType.Classic, new LevelResult { Star = 3, Score = 100 });
            data.SetCompletedLevel(1, LevelType.Classic, new LevelResult { Star = 1, Score = 20 });
            // Star and score are kept as separate bests. Level 0 keeps its earlier 3 stars but
            // takes the new score of 150 over 100.
            data.SetCompletedLevel(0, LevelType.Classic, new LevelResult { Star = 2, Score = 150 });
            Assert.Equal(3, data.GetLevelResult(0, LevelType.Classic).Star);
            Assert.Equal(150, data.GetLevelResult(0, LevelType.Classic).Score);
            Assert.Equal(20, data.GetLevelResult(1, LevelType.Classic).Score);
            Assert.Null(data.GetLevelResult(2, LevelType.Classic));

            // A level completed before the one ahead of it keeps its own place.
            data.SetCompletedLevel(3, LevelType.Classic, new LevelResult { Star = 2, Score = 30 });
            // Saving level 3 before level 2 leaves level 2 empty rather than moving level 3 into
            // its place.
            Assert.Null(data.GetLevelResult(2, LevelType.Classic));
            Assert.Equal(30, data.GetLevelResult(3, LevelType.Classic).Score);
            data.SetCompletedLevel(2, LevelType.Classic, new LevelResult { Star = 1, Score = 25 });
            Assert.Equal(25, data.GetLevelResult(2, LevelType.Classic).Score);
            Assert.Equal(30, data.GetLevelResult(3, LevelType.Classic).Score);

            data.SetCompletedLevel(1, LevelType.Endless, new LevelResult { Star = 1, Score = 40 });
            // For an endless slot, a lower score (30) does not replace the stored 40.
            data.SetCompletedLevel(1, LevelType.Endless, new LevelResult { Star = 1, Score = 30 });
            Assert.Equal(40, data.GetLevelResult(1, LevelType.Endless).Score);
            Assert.Null(data.GetLevelResult(0, LevelType.Endless));
            // Endless slots have a fixed size: slot 1 is accepted, while slot 3 throws
            // IndexOutOfRangeException.
            Assert.Throws<IndexOutOfRangeException>(() => data.SetCompletedLevel(3, LevelType.Endless, new LevelResult()));
        }

        [Fact]
        public void EachRoundOfVehicleColoursCanComeInEitherOrder()
        {
            // RandomRange(0, 2) is expected to return 0 and 1 in random order. The test fails only
            // if all fifty draws come out in the same order.
            var rounds = Enumerable.Range(0, 50).Select(i => string.Join(",", Utilities.RandomRange(0, 2))).Distinct();
            Assert.Equal(new[] { "0,1", "1,0" }, rounds.OrderBy(round => round));
        }

        [Theory]
        [InlineData(0, 0, 0, 2, 0f)]
        [InlineData(0, 0, 2, 2, 0.25f)]
        [InlineData(2, 0, 0, 2, 0.25f)]
        public void VehiclesEndEachRoadOnItsOutputPoint(float inX, float inZ, float outX, float outZ, float arc)
        {
            var direction = new Direction { InputPoint = new Vector3(inX, 0, inZ), OutputPoint = new Vector3(outX, 0, outZ) };
            // A straight road from (0,0) to (0,2) is 2 long. For a curved road the expected length
            // is arc × the circumference of a radius-2 circle: a 0.25 arc gives 2π·0.25·2 = π ≈
            // 3.142.
            var length = arc > 0 ? Mathf.PI * 2 * arc * 2 : 2f;
            Assert.Equal(length, direction.Length, 3);

            var movement = new Movement
            {
                From = direction.InputPoint,
                To = direction.OutputPoint,
                IsClockwise = direction.IsClockwise,
                TrigonometricArea = direction.TrigonometricArea
            };
            movement.Speed = 1.5f;
            movement.Init();

            var position = direction.InputPoint;
            var steps = 0;
            // Steps until the vehicle is within 0.01 of the output point, with a cap of 1000 steps
            // so a vehicle that never arrives ends the loop instead of hanging it.
            for (; Vector3.Distance(position, direction.OutputPoint) > 0.01f && steps < 1000; steps++)
            {
                var next = movement.Move(position);
                Assert.True(Vector3.Distance(next, position) < 0.1f);
                position = next;
            }

            // The time taken should match length divided by speed, within 0.1. A straight road
            // takes 2/1.5 ≈ 1.33 s and a quarter curve takes π/1.5 ≈ 2.09 s.
            Assert.InRange(steps * Time.deltaTime, length / 1.5f - 0.1f, length / 1.5f + 0.1f);
        }

        [Fact]
        public void DailyGiftComesTwentyFourHoursAfterTheLastAndGivesCoins()
        {
            // Fresh game data is expected to hold 300 coins, so this 100-coin gift brings the
            // total to 400. Claiming it also starts the 24-hour wait.
            GiftManager.UseDailyGift(Gift.Coin, 100);
            Assert.False(GiftManager.HasDailyGift());
            Assert.Equal(400, AppState.GameData.CoinCount);

            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // 86000 seconds is just under 24 hours, so no gift yet; 86400 is exactly 24 hours, and
            // the gift is ready.
            PlayerPrefs.SetString("LastDailyGiftEarningTime", (now - 86000).ToString());
            Assert.False(GiftManager.HasDailyGift());
            PlayerPrefs.SetString("LastDailyGiftEarningTime", (now - 86400).ToString());
            Assert.True(GiftManager.HasDailyGift());

            // Two hundred draws are expected to hit each of the four coin amounts, each labelled
            // as its count followed by " coins".
            var gifts = Enumerable.Range(0, 200).Select(i => GiftManager.GetRandomCoinGift()).ToList();
            Assert.Equal(new[] { 50, 100, 150, 200 }, gifts.Select(gift => gift.Count).Distinct().OrderBy(count => count));
            Assert.All(gifts, gift => Assert.Equal(gift.Count + " coins", gift.Text));

            var anyGifts = Enumerable.Range(0, 200).Select(i => GiftManager.GetRandomGift()).ToList();
            Assert.Equal(Enum.GetValues<Gift>(), anyGifts.Select(gift => gift.Type).Distinct().OrderBy(type => type));
            Assert.Contains(anyGifts, gift => gift.Text == "1 VehicleRepair");
        }

        [Fact]
        public void PowerUpsCostOneHundredCoinsEach()
        {
            AppState.GameData.CoinCount = 150;
            // One power-up costs 100 coins, so 150 drops to 50. The 50 left cannot pay for a
            // second one, and a failed purchase leaves both coins and power-up count unchanged.
            Assert.True(PowerUpsManager.BuyPowerUp(PowerUps.GameSlowDown));
            Assert.Equal(50, AppState.GameData.CoinCount);
            Assert.Equal(3, AppState.GameData.EarnedPowerUps.GameSlowDown);

            Assert.False(PowerUpsManager.BuyPowerUp(PowerUps.GameSlowDown));
            Assert.Equal(50, AppState.GameData.CoinCount);
            Assert.Equal(3, AppState.GameData.EarnedPowerUps.GameSlowDown);
        }

        [Fact]
        public void LanguageFallsBackToEnglishAndTogglesThroughTheConfiguredOnes()
        {
            Assert.Equal("en", LanguageManager.Instance.GetDefaultLanguage());
            // SetLanguage returns false for an id that is not configured.
            Assert.True(LanguageManager.Instance.SetLanguage("en"));
            Assert.False(LanguageManager.Instance.SetLanguage("xx"));

            // Toggling moves from en to tr and back again, saving the choice under the "Language"
            // key and updating AppState.Translate.
            Assert.Equal("tr", LanguageManager.Instance.ToggleLanguage().LanguageId);
            Assert.Equal("tr", PlayerPrefs.GetString("Language"));
            Assert.Equal("en", LanguageManager.Instance.ToggleLanguage().LanguageId);
            Assert.Equal("en", AppState.Translate.LanguageId);
        }

        [Fact]
        public void CloudDataBinderRefusesTypesOutsideTheGameAndTheAllowedSystemOnes()
        {
            // The binder is a private nested type, so it is found by reflection and created with
            // nonPublic set to true.
            var type = typeof(GameServicesManager).GetNestedType("GameDataSerializationBinder", BindingFlags.NonPublic);
            var binder = (SerializationBinder)Activator.CreateInstance(type, true);

            Assert.Equal(typeof(GameData), binder.BindToType(typeof(GameData).Assembly.FullName, typeof(GameData).FullName));
            // Dictionary<int, LevelResult> comes from the core library but is allowed because its
            // type arguments are allowed.
            Assert.Equal(typeof(Dictionary<int, LevelResult>),
                binder.BindToType(typeof(Dictionary<,>).Assembly.FullName, typeof(Dictionary<int, LevelResult>).FullName));
            Assert.Throws<SerializationException>(() =>
                binder.BindToType(typeof(FileInfo).Assembly.FullName, typeof(FileInfo).FullName));
            // List<FileInfo> is refused even though List comes from the core library, because its
            // type argument is not allowed. An unknown assembly is refused the same way, always
            // with a SerializationException.
            Assert.Throws<SerializationException>(() =>
                binder.BindToType(typeof(List<>).Assembly.FullName, typeof(List<FileInfo>).FullName));
            Assert.Throws<SerializationException>(() => binder.BindToType("Nowhere", "Nothing.AtAll"));
        }

        [Fact]
        public void SavedGameLoadsBackAndAMissingOneStartsFresh()
        {
            var strategy = new SaveGameFreeSaveLoadStrategy();
            // The per-test folder starts with no save, so Load returns fresh data with 300 coins.
            Assert.Equal(300, strategy.Load().CoinCount);

            var data = new GameData { CoinCount = 42, IsAdsDisabled = true };
            data.SetCompletedLevel(0, LevelType.Classic, new LevelResult { Star = 2, Score = 60 });
            strategy.Save(data);

            // Loading through a new strategy instance shows the values came back from storage, not
            // from an object still held in memory. VehicleRepair was never set here, so its
            // default of 2 survives the save and load.
            var loaded = new SaveGameFreeSaveLoadStrategy().Load();
            Assert.Equal(42, loaded.CoinCount);
            Assert.True(loaded.IsAdsDisabled);
            Assert.Equal(60, loaded.GetLevelResult(0, LevelType.Classic).Score);
            Assert.Equal(2, loaded.EarnedPowerUps.VehicleRepair);
        }

        [Fact]
        public void LevelRemoteConfigFallsBackToTheDefaultsWhenAbsentOrBroken()
        {
            var defaults = new LevelRemoteConfig { Duration = 10, VehicleSpeed = 1.5f };
            // A key holding broken JSON and a key that is missing both return the given defaults.
            // "Good" overrides duration and speed with the values from the file.
            Assert.Equal(defaults, RemoteConfigHelper.Instance.GetLevelRemoteConfig("Broken", defaults));
            Assert.Equal(defaults, RemoteConfigHelper.Instance.GetLevelRemoteConfig("Missing", defaults));

            var remote = RemoteConfigHelper.Instance.GetLevelRemoteConfig("Good", defaults);
            Assert.Equal(7, remote.Duration);
            Assert.Equal(2f, remote.VehicleSpeed);
        }
    }
}
