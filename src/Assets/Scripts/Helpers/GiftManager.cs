/*
 * Produces random gifts as a type, a count and display text, and applies gifts by adding to
 * counters in AppState.GameData and then saving through GameDataManager. The daily gift is gated
 * by a Unix-seconds timestamp kept in PlayerPrefs under "LastDailyGiftEarningTime": HasDailyGift
 * reads it, and UseDailyGift writes it before applying the gift.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Helpers
{
    public static class GiftManager
    {
        /// <summary>
        /// Coin gift amounts; the random pick makes each one equally likely.
        /// </summary>
        private static readonly int[] RandomCoinValues = {50, 100, 150, 200};


        public static GiftStruct GetRandomCoinGift()
        {
            var randomGift = new GiftStruct
            {
                Type = Gift.Coin,
                Count = GetRandomCoinGiftCount()
            };

            randomGift.Text = GiftToText(randomGift.Type, randomGift.Count);

            return randomGift;
        }

        public static GiftStruct GetRandomGift()
        {
            // Gift values run from 1 to the count; Range with integer bounds excludes the upper
            // bound, so it is one past the count.
            var randomGiftIndex =
                UnityEngine.Random.Range(1, Enum.GetNames(typeof(Gift)).Length + 1);

            var randomGift = new GiftStruct
            {
                Type = (Gift) Enum.Parse(typeof(Gift), randomGiftIndex.ToString()),
                Count = 1
            };

            // Only coin gifts get a random amount; every other type is given once.
            if (randomGift.Type == Gift.Coin)
                randomGift.Count = GetRandomCoinGiftCount();

            randomGift.Text = GiftToText(randomGift.Type, randomGift.Count);

            return randomGift;
        }

        /// <summary>
        /// Each case adds count to one counter, and only coin changes raise CoinCountChanged. Save
        /// runs after every known gift, while an unknown type throws before anything changes or is
        /// saved.
        /// </summary>
        public static void UseGift(Gift gift, int count = 1)
        {
            switch (gift)
            {
                case Gift.Coin:
                    AppState.GameData.CoinCount += count;
                    EventBus.CoinCountChanged();
                    break;
                case Gift.VehicleRepair:
                    AppState.GameData.EarnedPowerUps.VehicleRepair += count;
                    break;
                case Gift.VehicleSpeedUp:
                    AppState.GameData.EarnedPowerUps.VehicleSpeedUp += count;
                    break;
                case Gift.GameSlowDown:
                    AppState.GameData.EarnedPowerUps.GameSlowDown += count;
                    break;
                case Gift.AdditionalTime:
                    AppState.GameData.EarnedPowerUps.AdditionalTime += count;
                    break;
                default:
                    throw new Exception("Wrong gift type to use: " + gift);
            }

            GameDataManager.Instance.Save();
        }

        public static bool HasDailyGift()
        {
            var dateAsText = PlayerPrefs.GetString("LastDailyGiftEarningTime");
            // With no stored time, lastTime is 0, so the elapsed value is the full Unix time and
            // the gift counts as available.
            var lastTime = !string.IsNullOrEmpty(dateAsText) ? Convert.ToInt32(dateAsText) : 0;
            var timePassed = (int) DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds -
                             lastTime;

            // 86400 seconds is 24 hours; for example, a gift taken at timestamp 1000 becomes
            // available again at 87400.
            return timePassed >= 86400;
        }

        /// <summary>
        /// This methods should only be called if HasDailyGift condition is checked
        /// </summary>
        /// <param name="gift"></param>
        /// <param name="count"></param>
        public static void UseDailyGift(Gift gift, int count)
        {
            // Calculate and save the time
            var unixTimestamp = (int) DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            // The timestamp is stored before UseGift runs, so it is written even if UseGift throws
            // for an unknown gift type.
            PlayerPrefs.SetString("LastDailyGiftEarningTime", unixTimestamp.ToString());

            // Gift the user with price
            UseGift(gift, count);
        }

        private static string GiftToText(Gift gift, int count = 1)
        {
            switch (gift)
            {
                case Gift.Coin:
                    return string.Format(AppState.Translate.XCoins, count);
                case Gift.VehicleRepair:
                case Gift.VehicleSpeedUp:
                case Gift.GameSlowDown:
                case Gift.AdditionalTime:
                    // Non-coin gifts are not translated: the count and the enum member name are
                    // joined, for example "1 VehicleRepair".
                    return count + " " + gift;
                default:
                    throw new Exception("Wrong gift type to translate: " + gift);
            }
        }

        private static int GetRandomCoinGiftCount()
        {
            var arrayLength = RandomCoinValues.Length;
            // Range with int bounds excludes the upper bound, so the index runs from 0 to Length -
            // 1, here 0 to 3.
            var randomIndex =
                UnityEngine.Random.Range(0, arrayLength);

            return RandomCoinValues[randomIndex];
        }
    }
}
