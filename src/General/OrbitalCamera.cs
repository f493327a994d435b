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
        /// Enabled with a camera point of the map, the camera stands at that point; with any other target it
        /// circles it. Disabled, it stays where it is.
        /// </summary>
        public void SetOrbital(bool enable, Transform target)
        {
            _isOrbital = enable && Array.IndexOf(GetCameraPoints(), target) < 0;
            _target = target;

            if (_isOrbital)
                _angle = target.eulerAngles.y;
            else if (enable)
                StandAt(target);
        }

        private void LateUpdate()
        {
            if (!_isOrbital)
                return;

            // The target is gone (the killer left or respawned): the camera stands at the map's first point.
            if (_target == null)
            {
                _isOrbital = false;
                Transform[] points = GetCameraPoints();
                if (points.Length > 0)
                    StandAt(points[0]);

                return;
            }

            _angle += _speed * Time.deltaTime;
            transform.position = _target.position + Quaternion.Euler(0f, _angle, 0f) * new Vector3(0f, _height, -_distance);
            transform.LookAt(_target.position);
        }

        private void StandAt(Transform point)
        {
            transform.SetPositionAndRotation(point.position, point.rotation);
        }

        private Transform[] GetCameraPoints()
        {
            var map = GameLoopManager.Instance.GetCurrentMap();
            return map == null ? Array.Empty<Transform>() : map.Location.CameraPoints;
        }
    }
}
