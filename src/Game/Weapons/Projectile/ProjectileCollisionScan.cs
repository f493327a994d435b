/*
 * Direct-hit projectile: on a hostile target, the shooter's own client shows a damage number and
 * the server applies the full _damage, credited to the shooter's network object. Disposal follows
 * the base class's _disposeType.
 */
#region Preamble

using FishNet;
using FishNet.Connection;
using FishNet.Object;
using UnityEngine;

#endregion

namespace Game.Weapons.Projectile
{
    public class ProjectileCollisionScan : Projectile
    {
        protected override void OnTargetCollision(Collision collision, Enemy.IEnemy enemy)
        {
            if (InstanceFinder.IsClientStarted)
            {
                if (_enemy.GetNetworkObject().Owner == InstanceFinder.ClientManager.Connection)
                {
                    General.GeneralFunc.Instance.SpawnNumber(transform.position, _damage);
                }
            }

            if (InstanceFinder.IsServerStarted)
            {
                NetworkObject owner = _enemy.GetNetworkObject();

                var damageData = new DamageData(_damage, owner);
                enemy.ApplyDamage(damageData);
            }
        }
    }
}
