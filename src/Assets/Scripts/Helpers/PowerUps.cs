/*
 * Power-up kinds numbered 1 to 4, matching Gift's first four values; the serializable struct holds
 * one count per kind.
 */
namespace Assets.Scripts.Helpers
{
    public enum PowerUps
    {
        VehicleRepair = 1,
        VehicleSpeedUp = 2,
        GameSlowDown = 3,
        AdditionalTime = 4
    }

    [System.Serializable]
    public struct PowerUpsStruct
    {
        public int VehicleRepair;
        public int VehicleSpeedUp;
        public int GameSlowDown;
        public int AdditionalTime;
    }
}
