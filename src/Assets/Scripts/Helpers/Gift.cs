/*
 * Gift kinds numbered from 1; GiftStruct pairs one kind with a count and text.
 */
namespace Assets.Scripts.Helpers
{
    public enum Gift
    {
        VehicleRepair = 1,
        VehicleSpeedUp = 2,
        GameSlowDown = 3,
        AdditionalTime = 4,
        Coin = 5
    }

    public struct GiftStruct
    {
        public Gift Type;
        public int Count;
        public string Text;
    }
}
