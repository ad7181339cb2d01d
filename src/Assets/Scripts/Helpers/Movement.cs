/*
 * Moves an object from From to To one frame at a time, either along a straight axis line or along
 * a quarter circle, and Move returns the new position. Setup must happen in order: From and To
 * first, then Speed, which derives the radius and the path type from them, then TrigonometricArea,
 * IsClockwise and Init for the starting angle and direction. Move then advances by Time.deltaTime
 * each frame, and MovementRotation reads the positions that Move stored.
 */
using UnityEngine;

namespace Assets.Scripts.Helpers
{
    public class Movement
    {
        private const float Degree90 = Mathf.PI * 0.5f;
        private const float Degree180 = Mathf.PI;
        private const float Degree270 = Mathf.PI * 1.5f;
        private const float Degree360 = Mathf.PI * 2f;
        public Vector3 From;
        public Vector3 To;
        public int TrigonometricArea;
        private float _radius;
        private float _offsetDegree;
        private float _relativeDegree;
        private float _absoluteDegree;
        private float _fixedSpeed;
        private bool _isMovingStraight;
        private Vector3 _previousPosition;
        private Vector3 _currentPosition;
        private Vector3 _direction;

        public bool IsClockwise = true;
        private Vector3 _movementDirection = Vector3.zero;
        private Vector3 _offset = Vector3.zero;
        private float _degreeStepSign = 1;

        public float Speed
        {
            private get
            {
                return _fixedSpeed;
            }
            set
            {
                _radius = GetRadius();

                if (_radius > 0)
                {
                    _isMovingStraight = GetIsMovingStraight();
                    // On an arc, the linear speed is divided by the radius to give radians per
                    // second; for example, speed 2 on radius 4 gives 0.5, so the quarter turn of
                    // about 1.57 radians takes about 3.1 seconds.
                    _fixedSpeed = _isMovingStraight ? value : value / _radius;
                }
                else
                {
                    // When From and To are equal on both axes, the radius is 0 and so is the
                    // speed, and Move returns From.
                    _fixedSpeed = 0;
                }
            }
        }

        public Vector3 Move(Vector3 position)
        {
            _previousPosition = position;
            _offset = position - From;

            if (_isMovingStraight)
            {
                _offset.x += Time.deltaTime * _movementDirection.x * Speed;
                _offset.z += Time.deltaTime * _movementDirection.z * Speed;
            }
            else
            {
                _offset = CircularMovement(_offset);
            }

            // Clamping the offset to plus or minus the radius on each axis stops straight movement
            // at To instead of overshooting.
            _offset.x = Mathf.Clamp(_offset.x, -_radius, _radius);
            _offset.z = Mathf.Clamp(_offset.z, -_radius, _radius);

            _currentPosition = From + _offset;

            return _currentPosition;
        }

        public Quaternion MovementRotation()
        {
            _direction = _previousPosition - _currentPosition;
            // Uses the vector from the new position back to the one passed to Move; with no
            // movement the rotation is identity.
            return _direction.magnitude > 0 ? Quaternion.LookRotation(_direction) : Quaternion.identity;
        }

        public void Init()
        {
            _relativeDegree = 0f;
            // Each area adds 90 degrees, and counterclockwise starts one quarter earlier.
            // Resetting _relativeDegree makes every Init start a fresh arc.
            _offsetDegree = (TrigonometricArea + (IsClockwise ? 0 : -1)) * Degree90;

            _movementDirection = Calculator.FindMovementDirection(From, To);
        }

        private float GetRadius()
        {
            _radius = Mathf.Abs(From.x - To.x);

            if (_radius == 0)
                _radius = Mathf.Abs(From.z - To.z);

            return _radius;
        }

        private Vector3 CircularMovement(Vector3 position)
        {
            _degreeStepSign = IsClockwise ? -1 : 1;

            _relativeDegree += Time.deltaTime * _degreeStepSign * Speed;
            _absoluteDegree = _relativeDegree + _offsetDegree;

            if (_degreeStepSign == 1)
            {
                // The clamp keeps the angle within one 90-degree window from the starting angle,
                // so the arc ends after a quarter turn.
                _absoluteDegree = Mathf.Clamp(_absoluteDegree, _offsetDegree, _offsetDegree + Degree90);
            }
            else
            {
                _absoluteDegree = Mathf.Clamp(_absoluteDegree, _offsetDegree - Degree90, _offsetDegree);
            }

            // Cos and sin give a point on a circle of this radius, and ApplyOffset shifts it so
            // the arc starts at From. For example, with TrigonometricArea 3, IsClockwise false and
            // To - From = (r, -r), the start angle of 180 degrees gives (-r, 0), and adding r on x
            // gives (0, 0); at 270 degrees it gives (0, -r), plus r on x gives (r, -r), which is
            // To.
            position.x = Mathf.Cos(_absoluteDegree) * _radius;
            position.z = Mathf.Sin(_absoluteDegree) * _radius;

            return ApplyOffset(position);
        }

        /// <summary>
        /// Reads _degreeStepSign, which CircularMovement sets just before calling it.
        /// </summary>
        private Vector3 ApplyOffset(Vector3 position)
        {
            if (_movementDirection.x == 1 && _movementDirection.z == -1)
            {
                if (_degreeStepSign == 1)
                {
                    position.x += _radius;
                }
                else
                {
                    position.z -= _radius;
                }
            }
            else if (_movementDirection.x == -1 && _movementDirection.z == -1)
            {
                if (_degreeStepSign == 1)
                {
                    position.z -= _radius;
                }
                else
                {
                    position.x -= _radius;
                }
            }
            else if (_movementDirection.x == -1 && _movementDirection.z == 1)
            {
                if (_degreeStepSign == 1)
                {
                    position.x -= _radius;
                }
                else
                {
                    position.z += _radius;
                }
            }
            else
            {
                if (_degreeStepSign == 1)
                {
                    position.z += _radius;
                }
                else
                {
                    position.x += _radius;
                }
            }

            return position;
        }

        private bool GetIsMovingStraight()
        {
            var movementOnLine = To - From;
            return movementOnLine.x == 0 || movementOnLine.z == 0;
        }
    }
}
