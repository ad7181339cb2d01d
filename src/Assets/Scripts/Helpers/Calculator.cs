using System;
using UnityEngine;

namespace Assets.Scripts.Helpers
{
    public static class Calculator
    {
        /// <summary>
        /// Returns the movement area as a number, 1:First Area, 2:Second Area, 3:Third Area, 4:Fourth Area
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="isClockwise"></param>
        /// <returns></returns>
        public static int GetTrigonometricArea(Vector3 from, Vector3 to, bool isClockwise)
        {
            // Each component of the result is -1, 0 or 1, so a purely horizontal or vertical move
            // matches no branch below and falls through to 0.
            var directions = FindMovementDirection(from, to);

            if (directions.x == -1 && directions.z == -1)
                return isClockwise ? 4 : 2;
            if (directions.x == 1 && directions.z == 1)
                return isClockwise ? 2 : 4;
            if (directions.x == 1 && directions.z == -1)
                return isClockwise ? 1 : 3;
            if (directions.x == -1 && directions.z == 1)
                return isClockwise ? 3 : 1;

            // Zero means no quarter applies, which is the straight-line case that Movement handles
            // without an arc.
            return 0;
        }

        /// <summary>
        /// Finds if movement is clockwise or counter clockwise. WARNING:This is also used on the level itself be
        /// careful when you make changes.
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="origin"></param>
        /// <returns></returns>
        public static bool IsClockwise(Vector3 from, Vector3 to, Vector3 origin = default(Vector3))
        {
            // Determines if the movement direction is clockwise or counter clockwise.
            return (from.x - origin.x) * (to.z - origin.z) - (from.z - origin.z) * (to.x - origin.x) > 0;
        }

        /// <summary>
        /// Finds the movement sign on x and z axis
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public static Vector3 FindMovementDirection(Vector3 from, Vector3 to)
        {
            var movement = to - from;

            return new Vector3(
                movement.x == 0 ? 0 : Mathf.Sign(movement.x),
                0,
                movement.z == 0 ? 0 : Mathf.Sign(movement.z));
        }

        /// <summary>
        /// Duration is counted in whole seconds, and spacing is turned into seconds between
        /// vehicles by dividing by speed, so speed must be non-zero.
        /// </summary>
        public static int CalculateIncomingVehicleCount(int duration, float vehicleSpeed, float spaceBetweenVehicles,
            float minSpaceBetweenVehicles = 0, int decreaseSpaceBetweenVehiclesOnEveryXSeconds = 0,
            float decreaseVehicleSpaceAmount = 0)
        {
            if (spaceBetweenVehicles <= 0)
                throw new Exception("Araç mesafesi 0'dan büyük olmalı");
            
            var vehicleDistance = spaceBetweenVehicles / vehicleSpeed;
            var minVehicleDistance = minSpaceBetweenVehicles / vehicleSpeed;
            var decreaseVehicleDistanceAmount = decreaseVehicleSpaceAmount / vehicleSpeed;
            
            if (decreaseSpaceBetweenVehiclesOnEveryXSeconds == 0)
                return duration <= 0 || vehicleDistance <= 0 ? 0 : Mathf.CeilToInt(duration / vehicleDistance);

            var secondPassed = 0;
            var distanceLeft = 0f;
            var vehicleCreated = duration > 0 ? 1 : 0; // First vehicle appears immediately so we count it 

            // The loop simulates one second per pass. The loop stops at 1 rather than 0 because
            // the first vehicle was already counted at time zero.
            while (duration > 1)
            {
                duration--;
                secondPassed++;
                distanceLeft++;

                // The gap shrinks every X seconds but never drops below the minimum spacing
                // divided by speed.
                if (secondPassed % decreaseSpaceBetweenVehiclesOnEveryXSeconds == 0)
                    vehicleDistance = Mathf.Max(minVehicleDistance, vehicleDistance - decreaseVehicleDistanceAmount);

                if (distanceLeft < vehicleDistance)
                    continue;

                // The accumulator resets to zero rather than carrying the remainder, so any
                // leftover fraction of a second is dropped each time a vehicle spawns.
                distanceLeft = 0;
                vehicleCreated++;
            }

            return vehicleCreated;
        }

        /// <summary>
        /// With more than 10 packages, three misses are tolerated. For example, 20 packages require
        /// 17 vehicles.
        /// </summary>
        public static int CalculateMinimumRequiredVehicleCount(int incomingPackageCountOnStart)
        {
            // We can give 3 green warnings, with less than 10 vehicle we need to be sure about this
            return incomingPackageCountOnStart <= 10 ? incomingPackageCountOnStart : incomingPackageCountOnStart - 3;
        }

        public static int CalculateStarCount(int incomingPackageCountOnStart, int reachedRightPackageCount)
        {
            // A negative diff, meaning more correct deliveries than packages, gives 3 - diff above
            // 3, and Min caps the result back to 3.
            var diff = incomingPackageCountOnStart - reachedRightPackageCount;

            // With 10 or fewer packages even one mistake means the player should restart the level and re-do it
            if (incomingPackageCountOnStart <= 10)
                return diff == 0 ? 3 : 0;

            // We can give 3 green warnings, with less than 10 vehicle we need to be sure about this:
            return Mathf.Min(3, diff >= 3 ? 0 : (3 - diff));
        }

        public static bool ShouldDisplayNewChanceOffer(bool isRewardedAdLoaded, int coinCount, bool isEndlessGame,
            int reachedRightVehicleCount, int minimumRequiredVehicleCount)
        {
            // The offer is shown at most once until AppState clears this flag.
            if (AppState.IsGameOverOfferUsed)
                return false;

            // Clamping the divisor to at least 1 avoids division by zero. The integer division
            // inside truncates before the rounding, so RoundToInt has no effect on the result.
            minimumRequiredVehicleCount = Mathf.Max(1, minimumRequiredVehicleCount);
            var reachedRightVehiclePercentage =
                Mathf.RoundToInt(100 * reachedRightVehicleCount / minimumRequiredVehicleCount);

            // The player must be able to pay for the continue, either by watching an ad or with
            // coins. Endless games skip the progress window, while normal games need progress that
            // is not yet complete but has reached the configured minimum.
            return (isRewardedAdLoaded || coinCount >= GameConfig.Instance.RequiredCoinCountToContinuePlaying)
                   && (isEndlessGame || (reachedRightVehiclePercentage < 100 &&
                                         reachedRightVehiclePercentage >= GameConfig.Instance
                                             .RequiredPercentageToShowOfferModalAfterGameOver));
        }

        public static int CalculateCoinCount(int reachedRightVehicleCount, int starCount)
        {
            // A zero-star result earns nothing. Any success earns at least the configured minimum
            // coin count.
            return starCount <= 0
                ? 0
                : Mathf.Max(reachedRightVehicleCount * starCount *
                            GameConfig.Instance.EarnedCoinCountMultiplier,
                    GameConfig.Instance.MinimumCoinCountForEachSuccessfullGame);
        }

        public static bool HasNextLevel(int currentLevelIndex, int totalLevelCount, int unLockedLevelIndex)
        {
            // A next level exists only below both the last index and the highest unlocked index.
            // For example, with 10 levels and unlocked index 4, the check reduces to current < 4.
            return (currentLevelIndex <
                    Mathf.Min(totalLevelCount - 1, unLockedLevelIndex)); // Use min to be sure nothing wrong happens
        }

        /// <summary>
        /// The slow-down effect is refused while one is already running, so it cannot be stacked.
        /// </summary>
        public static bool CanGameSlowDown()
        {
            return AppState.GameData.CoinCount >= GameConfig.Instance.RequiredCoinCountForGameSlowDownEffect &&
                   !AppState.IsGameSlowDown;
        }

        public static int CalculateLevelScore(
            int stationCount,
            float speedUpTime,
            float totalGameTime,
            int rightVehicleCount,
            float rightVehiclePercentage,
            int starCount)
        {
            // Relative speed improvement over time 
            float speedUpFactor = 1 + (speedUpTime / totalGameTime);

            // Right vehicle percentage is already between 0 and 1, just add 1
            var rightVehicleFactor = 1 + (rightVehiclePercentage);

            // If totalGameTime is zero, speedUpFactor becomes infinity or NaN before the rounding. A
            // zero star count always gives a score of 0.
            return Mathf.RoundToInt(stationCount * rightVehicleCount * speedUpFactor * rightVehicleFactor * starCount);
        }
    }
}
