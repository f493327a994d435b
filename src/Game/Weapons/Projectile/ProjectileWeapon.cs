/*
 * Fires pooled projectiles with client prediction. The owning client aims by raycasting from the
 * screen centre, spawns its projectile at once and sends the shot with its tick to the server. The
 * server clamps the data, spawns its own copy advanced by the elapsed network time, and relays the
 * shot to the other observers, who do the same with a longer cap. SpawnProjectile is where all
 * three sides build and initialize a projectile.
 */
using FishNet;
using FishNet.Managing.Timing;
using FishNet.Object;
using General;
using UnityEngine;
using KinematicCharacterControllerNetworked;
using UnityEngine.Serialization;

namespace Game.Weapons.Projectile
{
    [SelectionBase]
    public class ProjectileWeapon : Shooting.WeaponShooting
    {
        [SerializeField] private Projectile _projectilePrefab;
        /// <summary>
        /// Cap on catch-up time for observer copies; the server caps at 0.15 s instead.
        /// </summary>
        private const float MAX_PASSED_TIME = 0.3f;

        protected override void Attack(int damage)
        {
            ClientFire();
        }

        [Client]
        private void ClientFire()
        {
            Vector3 position = _targetStartBullet.position;
            Ray ray = _camera.ViewportPointToRay(new Vector2(0.5f, 0.5f));

            RaycastHit objectHits = OnNeedCast(position, ray);

            // A miss with no collider fires nothing and leaves _canAttack as it was.
            if (objectHits.collider != null)
            {
                var dir = objectHits.point - position;
                Vector3 directionToTarget = dir.normalized;

                if (_networkAnimator != null)
                {
                    _networkAnimator.SetTrigger("Fire");
                }

                // Integer Random.Range excludes the upper bound, so damage runs from _damage.x to
                // _damage.y - 1.
                int randomDamage = Random.Range(_damage.x, _damage.y);
                SpawnProjectile(position, directionToTarget, 0, randomDamage);
                ServerFire(position, directionToTarget, TimeManager.Tick, randomDamage);

                _canAttack = false;
            }
        }

        protected virtual RaycastHit OnNeedCast(Vector3 position, Ray ray)
        {
            if (Physics.Raycast(ray, out var hit, Mathf.Infinity,
                    GetLayerMask(), QueryTriggerInteraction.Collide))
            {
                return hit;
            }

            // A default RaycastHit has a null collider, which ClientFire treats as no shot.
            return new RaycastHit();
        }

        protected virtual LayerMask GetLayerMask()
        {
            // Leaves out the layer that Projectile.Initialize places this team's projectiles on.
            return ~(1 << (_characterInfo.Value.TeamType == TeamType.Blue ? 12 : 13));
        }

        [ServerRpc]
        private void ServerFire(Vector3 position, Vector3 direction, uint tick, int damage)
        {
            float passedTime = (float) TimeManager.TimePassed(tick);
            // For example, a shot 0.2 s old spawns 0.15 s ahead on the server.
            passedTime = Mathf.Min(0.15f, passedTime);

            // Clamped to the weapon's range whichever of x and y is larger; for example, a range
            // of (10, 20) turns a sent 99 into 20.
            damage = Mathf.Clamp(damage, Mathf.Min(_damage.x, _damage.y), Mathf.Max(_damage.x, _damage.y));
            direction = direction.normalized;

            if (_networkAnimator != null)
            {
                _networkAnimator.SetTrigger("Fire");
            }

            SpawnProjectile(position, direction, passedTime, damage);
            // ExcludeOwner keeps the shooter's client, which already spawned its copy, from
            // spawning a second one.
            ObserversFire(position, direction, tick, damage);
        }

        private void SpawnProjectile(Vector3 position, Vector3 direction, float passedTime, int damage)
        {
            Projectile projectile = ObjectPool.Instance
                .Get(_projectilePrefab.gameObject, position, Quaternion.LookRotation(direction)).GetComponent<Projectile>();

            OnSpawnMuzzleParticle();

            // The first collider in the shooter's hierarchy is passed as the ignored collider, so
            // the projectile does not hit its own shooter.
            var ignoredCollider = base.gameObject.transform.root.GetComponentInChildren<Collider>();

            if (_enemy == null)
            {
                // Cached on first spawn so that each projectile carries the shooter for damage
                // credit.
                _enemy = base.gameObject.transform.root.GetComponentInChildren<Enemy.Enemy>();
            }

            projectile.Initialize(direction, passedTime, _characterInfo.Value.TeamType, damage, _particleConfig.Hit,
                _effectToApply, _enemy, ignoredCollider);
        }

        [ObserversRpc(ExcludeOwner = true)]
        private void ObserversFire(Vector3 position, Vector3 direction, uint tick, int damage)
        {
            float passedTime = (float) TimeManager.TimePassed(tick);
            passedTime = Mathf.Min(MAX_PASSED_TIME, passedTime);
            
            SpawnProjectile(position, direction, passedTime, damage);
        }


        /// <summary>
        /// These base firing hooks are left empty; shots go only through ClientFire and the RPCs.
        /// </summary>
        protected override void OnFire(PreciseTick pt, Vector3 position, Vector3 forward, int damage)
        {
        }

        protected override void Server_Attack(PreciseTick pt, Vector3 position, Vector3 forward, int damage)
        {
        }

        protected override void Fire(PreciseTick pt, int damage, Vector3 position = default, Vector3 forward = default)
        {
        }
    }
}
