/*
 * Turns a projectile's disposal into an area blast. When the base Projectile disposes it,
 * OnDispose runs PerfomeExplosion while the object still sits at the impact point, then empties
 * the hit list and the overlap settings. PerfomeExplosion gets colliders from _overlapSettings
 * and, for each one carrying IEnemy, computes a distance-scaled damage with
 * CalculateDamageByDistance. The server applies that damage to hostile targets, and a reduced
 * share to the shooter if the shooter is caught in the blast. Each client shows damage numbers for
 * its own shots and pushes character controllers away from the blast point.
 */
using System.Collections.Generic;
using FishNet;
using Game.Enemy;
using General;
using UnityEngine;

namespace Game.Weapons.Projectile
{
    public sealed class ExplosiveProjectile : Projectile
    {
        [SerializeField] private OverlapSettings _overlapSettings;
        [SerializeField] private bool _usePush;


        [Header("Explosion Damage Settings")] [SerializeField]
        private bool _useDistanceBasedDamage = true;

        [SerializeField] private float _maxExplosionRadius = 2.8f;
        [SerializeField] [Range(0.0f, 1.0f)] private float _minDamageMultiplier = 0.2f;

        [SerializeField] private float _pushForce = 10f;
        /// <summary>
        /// Replaced by the list TryFind hands back on each explosion, and cleared in OnDispose
        /// after use.
        /// </summary>
        private List<Collider> _enemies = new List<Collider>();

        /// <summary>
        /// Not serialized, so every instance uses it: a shooter caught in its own blast takes 60%
        /// of the damage computed for its position.
        /// </summary>
        private float _damageToShooter = 0.6f;

        protected override void OnDispose()
        {
            // Runs before Dispose returns the object to the pool, so transform.position is still
            // the blast centre.
            PerfomeExplosion();
            _enemies.Clear();
            _overlapSettings.Clear();
        }

        private void PerfomeExplosion()
        {
            if (_overlapSettings.TryFind(out _enemies, -1))
            {
                for (int i = 0; i < _enemies.Count; i++)
                {
                    if (_enemies[i] == null)
                        continue;

                    IEnemy enemy = _enemies[i].GetComponent<IEnemy>();

                    if (enemy == null)
                        continue;

                    // Looked up before the network branches because only the client push uses it;
                    // it is null when the target has no such controller below it.
                    var other = _enemies[i].GetComponentInChildren<KinematicCharacterControllerNetworked.ExampleCharacterControllerNetworked>();
                    var damage = CalculateDamageByDistance(_enemies[i].transform.position);

                    if (InstanceFinder.IsServerStarted)
                    {
                        // Damage is credited to the shooter's network object; a target beyond the
                        // radius still receives a call with 0 damage.
                        DamageData damageData = new DamageData(damage, _enemy.GetNetworkObject());

                        if (enemy != null)
                        {
                            if (IsEnemy(enemy))
                            {
                                enemy.ApplyDamage(damageData);
                            }

                            // Self-damage is truncated, not rounded: for example, 30 damage at the
                            // shooter's position gives (int)(30 * 0.6) = 18.
                            if (enemy == _enemy)
                            {
                                var selfDamage = (int)(damage * _damageToShooter);
                                _enemy.ApplyDamage(new DamageData(selfDamage, _enemy.GetNetworkObject(), true));
                            }
                        }

                    }

                    if (InstanceFinder.IsClientStarted
                        && enemy != null)
                    {
                        // A number is spawned only for hostile targets owned by a different
                        // connection than the shooter, and only on the shooter's own client.
                        if (IsEnemy(enemy) && _enemies[i].TryGetComponent(out Enemy.Enemy enemyData) && enemyData.GetNetworkObject()?.Owner != _enemy.GetNetworkObject()?.Owner)
                        {
                            if (_enemy.GetNetworkObject().Owner == InstanceFinder.ClientManager.Connection)
                                GeneralFunc.Instance.SpawnNumber(_enemies[i].transform.position, damage);
                        }

                        // Push runs on every client for any IEnemy found, allies and the shooter
                        // included, whatever IsEnemy returns; a target with an IStateHandler is
                        // pushed only while CanMove is true.
                        if (_usePush)
                        {
                            if (other != null)
                            {
                                var state = other.GetComponentInChildren<IStateHandler>();

                                if (state != null)
                                {
                                    if (state.CanMove)
                                    {
                                        other.PushFromPoint(transform.position, _pushForce);
                                    }
                                }
                                else
                                {
                                    other.PushFromPoint(transform.position, _pushForce);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Runs when the overlap finds nothing: logs the blast position and whatever
                // colliders the list still holds.
                Debug.Log(transform.position);
                Debug.Log("Not find | " + _enemies.Count.ToString());

                for (int i = 0; i < _enemies.Count; i++)
                {
                    if (_enemies[i] == null)
                        continue;

                    Debug.Log("Not find | " + _enemies[i].name + " | " +  _enemies[i].gameObject.layer.ToString());
                }
            }
        }

        // Вычисление урона с учетом расстояния от эпицентра взрыва
        private int CalculateDamageByDistance(Vector3 targetPosition)
        {
            if (!_useDistanceBasedDamage)
            {
                return _damage;
            }

            // Measured to the target transform's origin, not its nearest surface, so a collider
            // can be in the overlap yet beyond the radius.
            float distance = Vector3.Distance(transform.position, targetPosition);

            if (distance > _maxExplosionRadius)
            {
                return 0; // За пределами радиуса - урон равен нулю
            }

            // Линейная интерполяция урона между 100% и минимальным урона
            float normalizedDistance = distance / _maxExplosionRadius;
            // Example: _damage 50, radius 2.8 and a target 1.4 away give a normalized distance of
            // 0.5 and a multiplier of Lerp(1, 0.2, 0.5) = 0.6, so the result is 30; at the exact
            // edge the multiplier is 0.2, giving 10.
            float damageMultiplier = Mathf.Lerp(1.0f, _minDamageMultiplier, normalizedDistance);

            return Mathf.RoundToInt(_damage * damageMultiplier);
        }

        // Визуализация радиуса взрыва в редакторе
        private void OnDrawGizmos()
        {
            _overlapSettings.TryDrawGizmos();

            if (_useDistanceBasedDamage)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawWireSphere(transform.position, _maxExplosionRadius);
            }
        }

        private void OnDrawGizmosSelected()
        {
            _overlapSettings.TryDrawGizmos();

            if (_useDistanceBasedDamage)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawWireSphere(transform.position, _maxExplosionRadius);
            }
        }
    }
}
