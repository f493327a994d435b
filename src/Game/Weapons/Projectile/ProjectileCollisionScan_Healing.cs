/*
 * Arc-flying projectile that damages foes and heals its shooter. OnInitialize forces the arc
 * before the base Initialize reads it, and because IsEnemy always returns true, every IEnemy hit
 * reaches OnTargetCollision. There the hit is split by comparing teams: the shooter's client shows
 * damage or healing numbers, while the server damages hostile targets and tops up the shooter's
 * health.
 */
using FishNet;
using FishNet.Connection;
using FishNet.Object;
using General;
using UnityEngine;

namespace Game.Weapons.Projectile
{
    public class ProjectileCollisionScan_Healing : Projectile
    {
        [SerializeField] private int _healing;
        
        protected override void OnInitialize()
        {
            _useArcTrajectory = true;
            _gravity = 15f;
            _arcHeight = 3f;
        }

        protected override void OnTargetCollision(Collision collision, Enemy.IEnemy enemy)
        {
            var isLocalPlayer = _enemy.GetNetworkObject().Owner == InstanceFinder.ClientManager.Connection;
            // Uses strict team inequality, unlike the base IsEnemy; allies fall through to the
            // healing-number branch.
            var isEnemy = enemy.GetTeam() != _teamType;
            
            Debug.Log(enemy.GetTeam().ToString() + " " +  _teamType.ToString());
            
            if (InstanceFinder.IsClientStarted)
            {
                if (isLocalPlayer)
                {
                    if (isEnemy)
                    {
                        Debug.Log("SpawnDamageNumber");
                        GeneralFunc.Instance.SpawnNumber(transform.position, _damage);
                        
                        // On a pure client the shooter's health is raised locally as well, because
                        // the server branch below is skipped there.
                        if (!InstanceFinder.IsServerStarted && _enemy.GetCurrentHealth() < _enemy.GetMaxHealth())
                        {
                            Debug.Log("AddHealthPlayer");
                            _enemy.AddHealth(_healing);
                        }
                    }
                    else
                    {
                        if (isLocalPlayer)
                        {
                            Debug.Log("SpawnHealthNumber");
                            GeneralFunc.Instance.SpawnHealthNumber(transform.position, _healing);
                        }
                    }
                }
            }

            if (InstanceFinder.IsServerStarted)
            {
                if (isEnemy)
                {
                    NetworkObject target = null;

                    if (enemy is NetworkBehaviour networkEnemy)
                    {
                        target = networkEnemy.NetworkObject;
                    }

                    Debug.Log(target.name + " " + target.transform.position.ToString());
                    
                    var damageData = new DamageData(_damage, _enemy.GetNetworkObject(), false);
                    enemy.ApplyDamage(damageData);
                
                    // The shooter is healed only after damaging a hostile target, and only while
                    // below max health.
                    if (_enemy.GetCurrentHealth() < _enemy.GetMaxHealth())
                    {
                        _enemy.AddHealth(_healing);
                    }
                }
            }
        }

        protected override bool IsEnemy(Enemy.IEnemy enemy)
        {
            return true;
        }

        /// <summary>
        /// Empty override, so objects on the same layer are not added to the ignore list.
        /// </summary>
        protected override void OnBeforeCollision(Collision collision)
        {
        }
    }
}
