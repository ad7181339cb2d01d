/*
 * Drives a vehicle along a chain of level items. StartMotion places it at an item's input point
 * and aims a Movement at that item's output point, and Update steps that movement every frame
 * while the game is playing. When the vehicle reaches an output point, it raises the reached
 * events, leaves the item and moves to the item linked by the active direction, updating each
 * item's VehicleCountOnIt. Near a station it compares the trailing numbers in material names to
 * decide whether the delivery is correct. EventBus game end, pause and resume turn motion off and
 * on through _canMove.
 */
using System;
using Assets.Scripts.Helpers;
using UnityEngine;
using Random = UnityEngine.Random;
using System.Text.RegularExpressions;

namespace Assets.Scripts
{
    public abstract class VehicleBase : MonoBehaviour
    {
        /// <summary>
        /// Copied into the Movement only inside StartMotion, so a change applies from the next item
        /// on.
        /// </summary>
        [HideInInspector] public float Speed = 1;
        [HideInInspector] public string MaterialName;
        [HideInInspector] public VehicleEntryItem VehicleEntryItem;

        private VehicleBase _instance;
        /// <summary>
        /// The item being crossed now; it starts at the entry item and advances along
        /// ConnectedLevelItem links.
        /// </summary>
        private LevelItemBase _currentLevelItem;
        /// <summary>
        /// Gates Update; StartMotion and resume set it, pause and game end clear it.
        /// </summary>
        private bool _canMove;
        private Transform _transform;
        private Material _materialInstance;
        private readonly Movement _movement = new Movement();
        /// <summary>
        /// Captures the digits after a hyphen at the very end of a name, e.g. "Car-12" yields "12".
        /// </summary>
        private readonly Regex _findNumberRegex = new Regex("-([0-9]+)$", RegexOptions.IgnoreCase);

        private void Awake()
        {
            // StartMotion() without an argument reads VehicleEntryItem again, so an entry item
            // assigned after Awake still takes effect.
            _currentLevelItem = VehicleEntryItem;
            _transform = transform;

            // EventBus is used through its type name, so these handlers stay attached until
            // OnDestroy removes them.
            EventBus.OnGameEnd += HandleOnGameEnd;
            EventBus.OnGamePaused += HandleOnGamePaused;
            EventBus.OnGameResumed += HandleOnGameResumed;

            // The vehicle survives scene loads and keeps its subscriptions until it is destroyed.
            DontDestroyOnLoad(gameObject);
        }

        // Update is called once per frame
        private void Update()
        {
            // The whole frame is skipped, movement included, while the game isn't playing, motion
            // is stopped or the object is inactive.
            if (!AppState.IsGamePlaying || !_canMove || !gameObject.activeInHierarchy)
            {
                return;
            }

            var direction = _currentLevelItem.ActiveDirection;
            // Both points are flattened to y = 0 so only horizontal distance counts; 0.01 units is
            // the arrival tolerance.
            var vehiclePosition = new Vector3(_transform.position.x, 0, _transform.position.z);
            var outputPoint = _currentLevelItem.transform.position + direction.OutputPoint;
            outputPoint.y = 0;
            if (Vector3.Distance(vehiclePosition, outputPoint) <= 0.01f)
            {
                // Leaving the item here pairs with the increment on the next item, keeping
                // per-item counts balanced.
                _currentLevelItem.VehicleCountOnIt--;
                // Set new level item as current level item on vehicle
                if (_currentLevelItem.Type != LevelItemType.Station)
                {
                    // Before fires first, then the main event, both with false as the third
                    // argument; stations never advance the vehicle.
                    EventBus.BeforeVehicleReachedToOutputPoint(this, _currentLevelItem, false);
                    EventBus.VehicleReachedToOutputPoint(this, _currentLevelItem, false);
                    // Listeners get the item being left, because the reassignment happens after
                    // both events.
                    _currentLevelItem = _currentLevelItem.ActiveDirection.ConnectedLevelItem;
                    _currentLevelItem.VehicleCountOnIt++;

                    // Start motion to new level item
                    StartMotion(_currentLevelItem);
                }
            }

            // Looks one item ahead: when the linked item is a station, the distance is measured to
            // that station's own output point.
            if (_currentLevelItem.ActiveDirection.ConnectedLevelItem.Type == LevelItemType.Station)
            {
                var outputPointOfConnectedLevelitem = _currentLevelItem.ActiveDirection.ConnectedLevelItem.transform
                                                          .position +
                                                      _currentLevelItem.ActiveDirection.ConnectedLevelItem
                                                          .ActiveDirection
                                                          .OutputPoint;
                // Unlike the arrival check, this uses the full 3D position.
                var distanceToStation =
                    Vector3.Distance(gameObject.transform.position, outputPointOfConnectedLevelitem);
                // Both events are raised on every frame the vehicle stays within 1.3 units.
                if (distanceToStation <= 1.3f)
                {
                    // A delivery is correct when both trailing numbers match, e.g. station
                    // "Station-2" and vehicle "Van-2"; the rest of each name can differ.
                    var targetMaterialName = _findNumberRegex
                        .Match(_currentLevelItem.ActiveDirection.ConnectedLevelItem.MaterialName).Groups[1].Value;


                    var currentMaterialName = _findNumberRegex.Match(MaterialName).Groups[1].Value;
                    var isReachedToCorrectStation =
                        targetMaterialName == currentMaterialName;
                    EventBus.BeforeVehicleReachedToOutputPoint(this,
                        _currentLevelItem.ActiveDirection.ConnectedLevelItem, isReachedToCorrectStation);
                    EventBus.VehicleReachedToOutputPoint(this,
                        _currentLevelItem.ActiveDirection.ConnectedLevelItem, isReachedToCorrectStation);
                }
            }

            // Runs on every playing frame, including the frame an item was reached, after
            // StartMotion has already retargeted the movement.
            transform.rotation = _movement.MovementRotation();
            transform.position = _movement.Move(transform.position);
        }

        public void StartMotion(LevelItemBase targetLevelItem = null)
        {
            // An inactive vehicle is neither repositioned nor enabled.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            if (targetLevelItem == null)
            {
                // With no target, the vehicle restarts from the entry item and the current item is
                // reset to match.
                targetLevelItem = _currentLevelItem = VehicleEntryItem;
            }

            // Snaps the vehicle to the input point, so any leftover offset past the previous
            // output point is discarded.
            transform.position = targetLevelItem.transform.position + targetLevelItem.ActiveDirection.InputPoint;
            _movement.From = transform.position;
            _movement.To = targetLevelItem.transform.position + targetLevelItem.ActiveDirection.OutputPoint;
            _movement.IsClockwise = targetLevelItem.ActiveDirection.IsClockwise;
            _movement.TrigonometricArea = targetLevelItem.ActiveDirection.TrigonometricArea;
            _movement.Speed = Speed;
            _movement.Init();
            _canMove = true;
        }

        private LevelItemBase FindStation(LevelItemBase levelItem)
        {
            if (levelItem.Type == LevelItemType.Station)
            {
                return levelItem;
            }
            else
            {
                return FindStation(levelItem.ActiveDirection.ConnectedLevelItem);
            }
        }

        /// <summary>
        /// Counts the non-switch items before the first switch, starting with levelItem itself; it
        /// returns 0 if a station or null comes first. Example: Road, Road, Switch gives 2.
        /// </summary>
        private float FindNearestSwitcherDistance(LevelItemBase levelItem, int accumulator)
        {
            if (levelItem == null || levelItem.Type == LevelItemType.Station)
            {
                return 0;
            }

            if (levelItem.Type != LevelItemType.Switch)
            {
                accumulator++;
                return FindNearestSwitcherDistance(levelItem.ActiveDirection.ConnectedLevelItem, accumulator);
            }
            else
            {
                return accumulator;
            }
        }

        /// <summary>
        /// Linear search by exact name; the first match wins, and null is returned if there is
        /// none.
        /// </summary>
        private Material FindMaterialByName(string materialName)
        {
            var materialsCount = GameConfig.Instance.VehicleAndStationMaterials.Length;
            for (var i = 0; i < materialsCount; i++)
            {
                var material = GameConfig.Instance.VehicleAndStationMaterials[i];
                if (material.name == materialName)
                {
                    return material;
                }
            }

            return null;
        }

        /// <summary>
        /// When the distance from the next item is at most 1, it swaps the child renderer's
        /// material for the destination station's and updates MaterialName, which Update's station
        /// match reads.
        /// </summary>
        private void TurnMaterialToTheTargetStation()
        {
            var levelItem = _currentLevelItem.ActiveDirection.ConnectedLevelItem;
            var nearestSwitcherDistance = FindNearestSwitcherDistance(levelItem, 0);
            if (_currentLevelItem != null && nearestSwitcherDistance <= 1f)
            {
                var station = FindStation(_currentLevelItem);
                var material = FindMaterialByName(station.MaterialName);
                _materialInstance = transform.GetChild(0).GetComponent<Renderer>().material = material;
                MaterialName = _materialInstance.name;
            }
        }

        private void StopMotion()
        {
            _canMove = false;
        }

        private void ResumeMotion()
        {
            _canMove = true;
        }

        /// <summary>
        /// Every game result stops motion; the parameters are ignored.
        /// </summary>
        private void HandleOnGameEnd(GameResultType gameResultType, int starCount, int coinCount, int score)
        {
            StopMotion();
        }

        private void HandleOnGamePaused()
        {
            StopMotion();
        }

        private void HandleOnGameResumed()
        {
            ResumeMotion();
        }

        private void OnDestroy()
        {
            EventBus.OnGameEnd -= HandleOnGameEnd;
            EventBus.OnGamePaused -= HandleOnGamePaused;
            EventBus.OnGameResumed -= HandleOnGameResumed;
        }
    }
}
