/*
 * Base for level pieces that vehicles travel along. In Awake, each direction's exit is linked to
 * any other piece whose entry point lies within 0.1 world units of it. The scene lookup is cached
 * in a static array shared by all pieces, and it is cleared on destroy and before a game restart
 * so the next Awake searches the scene again.
 */
using Assets.Scripts.Helpers;
using UnityEngine;

namespace Assets.Scripts
{
    public abstract class LevelItemBase : MonoBehaviour
    {
        public Direction[] Directions;

        public LevelItemType Type { get; protected set; }

        [HideInInspector] public int VehicleCountOnIt;

        [HideInInspector] public string MaterialName;

        //Active direction of connected level item. So, out of this we can decide whether the cars will move along
        //with the road or not.
        public virtual Direction ActiveDirection
        {
            // The base class always uses the first direction; subclasses may override this to
            // choose another.
            get { return Directions[0]; }
        }

        protected virtual void Awake()
        {
            FindConnectedLevelItems();
            EventBus.OnBeforeGameRestart += HandleOnBeforeGameRestart;
        }

        /// <summary>
        /// Because the array is shared, only the first Awake after a reset searches the scene.
        /// Pieces created after that search are not in the array and cannot be found as
        /// connections.
        /// </summary>
        private static LevelItemBase[] _allLevelItemsInGame;

        private void OnDestroy()
        {
            _allLevelItemsInGame = null;
            EventBus.OnBeforeGameRestart -= HandleOnBeforeGameRestart;
        }

        private void FindConnectedLevelItems()
        {
            // FindObjectsOfType only returns active objects, so inactive pieces are never linked.
            if (_allLevelItemsInGame == null) _allLevelItemsInGame = FindObjectsOfType(typeof(LevelItemBase)) as LevelItemBase[];

            for (int i = 0, cnt = Directions.Length; i < cnt; i++)
            {
                if (_allLevelItemsInGame == null) continue;
                foreach (var item in _allLevelItemsInGame)
                {
                    if (item.gameObject.GetInstanceID() == gameObject.GetInstanceID()) continue;
                    foreach (var g in item.Directions)
                    {
                        // Points are the piece position plus the offset, with rotation ignored.
                        // For example, this piece at (0,0,0) with OutputPoint (0,0,5) and another
                        // at (0,0,10) with InputPoint (0,0,-5) meet at (0,0,5) and link. When
                        // several inputs match, the last one found wins.
                        if (
                            Vector3.Distance(
                                gameObject.transform.position + Directions[i].OutputPoint,
                                item.transform.position + g.InputPoint) <= 0.1f)
                        {
                            Directions[i].ConnectedLevelItem = item;
                        }
                    }
                }
            }
        }

        private void HandleOnBeforeGameRestart()
        {
            _allLevelItemsInGame = null;
        }
    }
}
