/*
 * Holds a road piece's entry and exit points, relative to the piece's position, plus the level
 * item its exit leads into, with lazily cached geometry derived from the two points. Turn
 * direction is computed once relative to the origin. The trigonometric area is computed once from
 * the points and that direction. Length treats the piece as either a straight segment or a quarter
 * circle.
 */
#region

using System;
using Assets.Scripts.Helpers;
using UnityEngine;

#endregion

namespace Assets.Scripts
{
    [Serializable]
    public struct Direction
    {
        public Vector3 InputPoint;
        public Vector3 OutputPoint;

        [HideInInspector] public LevelItemBase ConnectedLevelItem;

        private float _length;
        private bool? _isClockWise;
        private int? _trigonometricArea;

        public int TrigonometricArea
        {
            get
            {
                if (!_trigonometricArea.HasValue)
                    _trigonometricArea = Calculator.GetTrigonometricArea(InputPoint, OutputPoint, IsClockwise);

                return _trigonometricArea.HasValue ? (int) _trigonometricArea : 0;
            }
        }

        public bool IsClockwise
        {
            get
            {
                if (!_isClockWise.HasValue) _isClockWise = Calculator.IsClockwise(InputPoint, OutputPoint, Vector3.zero);

                return _isClockWise.HasValue ? (bool) _isClockWise : default(bool);
            }
        }

        /// <summary>
        /// A straight piece's length is its span along the axis that changes. Otherwise it is a
        /// quarter circle of radius diff. For example, Input (0,0,0) to Output (2,0,2) has no zero
        /// axis, so the length is π·2/2 ≈ 3.14. Input (0,0,0) to Output (0,0,5) has an x span of 0,
        /// so diff falls back to the z span and the length is 5. A result within 0.01 of zero is
        /// never treated as cached, so it is recomputed on each read.
        /// </summary>
        public float Length
        {
            get
            {
                if (Mathf.Abs(_length) > 0.01f)
                    return _length;

                var point = OutputPoint - InputPoint;
                var straightRoad = Mathf.Abs(point.x) <= 0.01f || Mathf.Abs(point.z) <= 0.01f;
                var diff = Mathf.Abs(InputPoint.x - OutputPoint.x);

                if (Mathf.Abs(diff) <= 0.01f)
                    diff = Mathf.Abs(InputPoint.z - OutputPoint.z);

                if (straightRoad)
                    _length = diff;
                else
                    _length = Mathf.PI * diff / 2;

                return _length;
            }
        }
    }
}
