/*
 * Two level modes, numbered from 1, so 0 is not a member.
 */
namespace Assets.Scripts.Entities
{
    public enum LevelType
    {
        Classic = 1,
        Endless = 2
    }
}
