/*
 * Serializable per-level tuning values: duration, vehicle speed, and a gap between vehicles that
 * shrinks over time down to a minimum.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Scripts.Assets
{
    [Serializable]
    public struct LevelRemoteConfig
    {
        public int Duration;
        public float VehicleSpeed;
        public float SpaceBetweenVehicles;
        public float MinSpaceBetweenVehicles;
        public int DecreaseSpaceBetweenVehiclesOnEveryXSeconds;
        public float DecreaseVehicleSpaceAmount;
    }
}
