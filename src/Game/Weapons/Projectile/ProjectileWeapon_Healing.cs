/*
 * Healing weapon variant that aims through all layers and picks the nearest hit belonging to
 * another owner, letting the ray pass through the shooter's own body.
 */
using System.Collections.Generic;
using FishNet;
using FishNet.Object;
using UnityEngine;

namespace Game.Weapons.Projectile
{
    public class ProjectileWeapon_Healing : ProjectileWeapon
    {
        private RaycastHit[] _hitsColliders;
        private int _hitsCount;

        protected override void OnAwake()
        {
            base.OnAwake();

            // Holds up to 16 hits per shot; RaycastNonAlloc drops any beyond that.
            _hitsColliders = new RaycastHit[16];
        }

        protected override RaycastHit OnNeedCast(Vector3 position, Ray ray)
        {
            _hitsCount = Physics.RaycastNonAlloc(ray, _hitsColliders, Mathf.Infinity, GetLayerMask(),
                QueryTriggerInteraction.Collide);
            // RaycastNonAlloc results come back unordered, so the filled part is sorted nearest
            // first.
            System.Array.Sort(_hitsColliders, 0, _hitsCount, Comparer<RaycastHit>.Create((a, b) => a.distance.CompareTo(b.distance)));

            if (_hitsCount > 0)
            {
                // Hits without an Enemy are skipped unless they are the last one. For example,
                // [wall, target] returns the target, [own body, wall] returns the wall, and [wall,
                // own body] returns nothing.
                for (int i = 0; i < _hitsCount; i++)
                {
                    var enemy = _hitsColliders[i].collider.gameObject.GetComponentInChildren<Enemy.Enemy>();

                    if (enemy != null)
                    {
                        if (enemy.GetNetworkObject().Owner == _enemy.GetNetworkObject().Owner)
                        {
                            Debug.Log("Shoot in i");
                            continue;
                        }

                        Debug.Log(_hitsColliders[i].collider.gameObject.name);
                        return _hitsColliders[i];
                    }
                    
                    if (i == _hitsCount - 1)
                    {
                        return _hitsColliders[i];
                    }
                }
            }

            // Reached only when nothing qualifies; clears the buffer and returns an empty hit so
            // that ClientFire skips the shot.
            System.Array.Clear(_hitsColliders, 0, _hitsColliders.Length);
            _hitsCount = 0;
            return new RaycastHit();
        }


        protected override LayerMask GetLayerMask()
        {
            return ~0;
        }
    }
}
