/*
 * Trades coins for power-ups kept in AppState.GameData.EarnedPowerUps. BuyPowerUp checks the
 * balance first, then increments the power-up, and only afterwards deducts the cost and saves
 * through GameDataManager. An unrecognised kind therefore costs nothing. Increase and Decrease
 * change counts in memory only and never save, so callers other than BuyPowerUp must persist
 * themselves.
 */
using Assets.Scripts.Assets;
using UnityEngine;

namespace Assets.Scripts.Helpers
{
    public static class PowerUpsManager
	{
		public static bool BuyPowerUp(PowerUps powerUps)
		{
			var coin = PowerUpsToCoin(powerUps);
			if (!HasEnoughCoins(powerUps)) return false;
			if (!IncreasePowerUp(powerUps)) return false;
            AppState.GameData.CoinCount -= coin;
            GameDataManager.Instance.Save();
			return true;
		}

		public static bool HasEnoughCoins(PowerUps powerUps)
		{
			var coin = PowerUpsToCoin(powerUps);
			return AppState.GameData.CoinCount >= coin;
		}
		
		/// <summary>
		/// Every kind costs 100 coins; the argument does not affect the price.
		/// </summary>
		public static int PowerUpsToCoin(PowerUps powerUps)
		{
			return 100;
		}

        public static bool IncreasePowerUp(PowerUps powerUps)
		{
			switch (powerUps)
			{
				case PowerUps.VehicleRepair:
					AppState.GameData.EarnedPowerUps.VehicleRepair++;
					return true;
				case PowerUps.VehicleSpeedUp:
					AppState.GameData.EarnedPowerUps.VehicleSpeedUp++;
					return true;
				case PowerUps.GameSlowDown:
					AppState.GameData.EarnedPowerUps.GameSlowDown++;
					return true;
				case PowerUps.AdditionalTime:
					AppState.GameData.EarnedPowerUps.AdditionalTime++;
					return true;
				default:
					if (Debug.isDebugBuild) Debug.LogWarning("Wrong PowerUps to Increase");
					return false;
			}
		}

        /// <summary>
        /// Decrements without checking the current count, and returns false only for an
        /// unrecognised kind, logging a warning in debug builds.
        /// </summary>
        public static bool DecreasePowerUp(PowerUps powerUps)
		{
			switch (powerUps)
			{
				case PowerUps.VehicleRepair:
					AppState.GameData.EarnedPowerUps.VehicleRepair--;
					return true;
				case PowerUps.VehicleSpeedUp:
					AppState.GameData.EarnedPowerUps.VehicleSpeedUp--;
					return true;
				case PowerUps.GameSlowDown:
					AppState.GameData.EarnedPowerUps.GameSlowDown--;
					return true;
				case PowerUps.AdditionalTime:
					AppState.GameData.EarnedPowerUps.AdditionalTime--;
					return true;
				default:
					if (Debug.isDebugBuild) Debug.LogWarning("Wrong PowerUps to Decrease");
					return false;
			}
		}
	}
}
