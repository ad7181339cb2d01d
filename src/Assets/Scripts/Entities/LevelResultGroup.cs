/*
 * Serializable pairing of per-level results with an unlocked level index.
 */
namespace Assets.Scripts.Entities
{
    [System.Serializable]
    public struct LevelResultGroup
    {
        public LevelResult[] Results;
        public int UnlockedLevelIndex;
    }
}
