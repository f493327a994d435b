using System;
using Game.Loop;
using UnityEngine;

namespace General
{
    /// <summary>
    /// The room's own camera, used while the local player has no body: it circles a target (the killer) or
    /// stands at one of the current map's camera points.
    /// </summary>
    public class OrbitalCamera : MonoBehaviour
    {
        public static OrbitalCamera Instance;

        [SerializeField] private float _distance = 5f;
        [SerializeField] private float _height = 2f;
        [SerializeField] private float _speed = 20f;

        private Transform _target;
        private bool _isOrbital;
        private float _angle;

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Enabled with a camera point of the map, or with no target, the camera stands at that point (the first
        /// one when there is no target); with any other target it circles it. Disabled, it stays where it is.
        /// </summary>
        public void SetOrbital(bool enable, Transform target)
        {
            _isOrbital = enable;
            _target = target;

            if (!enable)
                return;

            if (target == null || IsCameraPoint(target))
            {
                StandAtPoint(target);
                return;
            }

            _angle = target.eulerAngles.y;
        }

        private void LateUpdate()
        {
            if (!_isOrbital)
                return;

            // The target is gone (the killer left or respawned).
            if (_target == null)
            {
                SetOrbital(true, null);
                return;
            }

            if (IsCameraPoint(_target))
                return;

            _angle += _speed * Time.deltaTime;
            transform.position = _target.position + Quaternion.Euler(0f, _angle, 0f) * new Vector3(0f, _height, -_distance);
            transform.LookAt(_target.position);
        }

        private void StandAtPoint(Transform point)
        {
            if (point == null)
            {
                Transform[] points = GetCameraPoints();
                if (points.Length == 0)
                    return;

                point = points[0];
            }

            _target = point;
            transform.SetPositionAndRotation(point.position, point.rotation);
        }

        private bool IsCameraPoint(Transform target)
        {
            return Array.IndexOf(GetCameraPoints(), target) >= 0;
        }

        private Transform[] GetCameraPoints()
        {
            var map = GameLoopManager.Instance?.GetCurrentMap();
            if (map == null || map.Location == null || map.Location.CameraPoints == null)
                return Array.Empty<Transform>();

            return map.Location.CameraPoints;
        }
    }
}
