/*
 * A clickable junction that cycles which of its directions is active and shows only the matching
 * road. Awake collects the child renderers, shows the active road and spawns a spinning switcher
 * marker. A click during play advances the index unless a vehicle is on the switch, then raises
 * SwitchToggled.
 */
using Assets.Scripts.Helpers;
using UnityEngine;

namespace Assets.Scripts
{
    [RequireComponent(typeof(SphereCollider))]
    public class SwitchItem : LevelItemBase
    {
        private Renderer[] _roads;

        private Transform _switcherTransform;
        private readonly Vector3 _switcherOffset = new Vector3(0, 0.1f, 0);
        private readonly Vector3 _switcherRotationAxis = new Vector3(0, 0, 1);
        private float _switcherRotationSpeed;
        
        [Space]
        
        public int ActiveDirectionIndex;

        protected override void Awake()
        {
            Type = LevelItemType.Switch;
            
            base.Awake();
            
            // The renderers are collected before PlaceSwitcher adds the marker, so the marker's
            // renderers stay out of this list. Their order must match Directions, because both are
            // indexed by ActiveDirectionIndex.
            _roads = gameObject.GetComponentsInChildren<Renderer>();

            _switcherRotationSpeed = GameConfig.Instance.SwitcherRotationSpeed;
            UpdateSwitcher();
            PlaceSwitcher();
        }

        /// <summary>
        /// OnMouseDown is called when the user has pressed the mouse button while
        /// over the GUIElement or Collider.
        /// </summary>
        private void OnMouseDown()
        {
            if (AppState.ActiveMenuPage != MenuPage.IN_GAME)
            {
                return;
            }

            ToggleSwitch();
        }

        private void Update()
        {
            _switcherTransform.Rotate(_switcherRotationAxis, Time.deltaTime * _switcherRotationSpeed);
        }

        public override Direction ActiveDirection
        {
            get { return Directions[ActiveDirectionIndex]; }
        }

        private void UpdateSwitcher()
        {
            foreach (var road in _roads)
            {
                road.enabled = false;
            }

            _roads[ActiveDirectionIndex].enabled = true;
        }

        private void PlaceSwitcher()
        {
            var switcher = Instantiate(GameConfig.Instance.Switcher);
            _switcherTransform = switcher.transform;
            _switcherTransform.position = gameObject.transform.position + _switcherOffset;
            _switcherTransform.parent = gameObject.transform;
        }

        private void ToggleSwitch()
        {
            if (VehicleCountOnIt != 0)
            {
                return;
            }

            // Advances and wraps around: with three directions, index 1 becomes 2, and index 2
            // becomes 3, which is not below 3, so it wraps to 0.
            ActiveDirectionIndex = ++ActiveDirectionIndex >= Directions.Length ? 0 : ActiveDirectionIndex;
            UpdateSwitcher();
            EventBus.SwitchToggled();
        }
    }
}
