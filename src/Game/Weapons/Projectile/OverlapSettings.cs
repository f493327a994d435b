/*
 * Finds the colliders within _radius of _point on the given layers, ignoring trigger colliders.
 * TryFind refills one shared list on every call, so a caller must finish with the result before
 * the next call or Clear.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Weapons.Projectile
{
    /// <summary>
    /// An overlap sphere around a point, set in the Inspector; TryFind lists the colliders inside it.
    /// </summary>
    [Serializable]
    public class OverlapSettings
    {
        [SerializeField] private Transform _point;
        [SerializeField] private float _radius = 2.8f;

        private readonly List<Collider> _found = new List<Collider>();

        public bool TryFind(out List<Collider> found, LayerMask layerMask)
        {
            _found.Clear();
            _found.AddRange(Physics.OverlapSphere(_point.position, _radius, layerMask, QueryTriggerInteraction.Ignore));
            // The out list is the shared field itself, not a copy.
            found = _found;
            return _found.Count > 0;
        }

        public void Clear()
        {
            _found.Clear();
        }

        public void TryDrawGizmos()
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(_point.position, _radius);
        }
    }
}
