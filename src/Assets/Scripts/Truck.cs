/*
 * A vehicle that uses VehicleBase's behaviour unchanged and adds nothing.
 */
namespace Assets.Scripts
{
    public class Truck : VehicleBase
    {
    }
}
