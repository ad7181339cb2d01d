/*
 * Marks a level piece as road type before base Awake links its connections.
 */
namespace Assets.Scripts
{
    public class RoadItem : LevelItemBase
    {
        protected override void Awake()
        {
            Type = LevelItemType.Road;
            base.Awake();
        }
    }
}
