/*
 * Base for weapons that fire along the centre of the owner's camera and let the server resolve the
 * hit. On the owner, PerfomeAttack checks CanAttack, rolls damage and calls Attack, which builds
 * the ray and stamps the current tick; Fire triggers the fire animation and sends the shot to
 * Server_Attack, which hands it to OnFire for subclasses. The team comes from Init through a
 * server RPC into a synced value, so the server knows it when resolving hits.
 */
using FishNet.Component.Animating;
using FishNet.Managing.Timing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using Game.Enemy;
using General;
using General.Interface;
using UnityEngine;

namespace Game.Weapons.Shooting
{
    /// <summary>
    /// A weapon that shoots where the owner's camera looks. The owner stamps each shot with its tick and
    /// sends it to the server, where OnFire resolves it. A single-shot weapon clears _canAttack after a
    /// shot; releasing the button allows the next one.
    /// </summary>
    public abstract class WeaponShooting : Weapon
    {
        [SerializeField] protected Transform _targetStartBullet;
        [SerializeField] protected NetworkAnimator _networkAnimator;
        [SerializeField] protected Vector2Int _damage = new Vector2Int(10, 10);
        [SerializeField] protected float _fireRate = 0.2f;
        [SerializeField] protected EffectType _effectToApply;
        [SerializeField] protected ParticleConfig _particleConfig = new ParticleConfig();

        /// <summary>
        /// Written by the server in Server_SetTeam and synced to clients; subclasses read TeamType
        /// from it.
        /// </summary>
        protected readonly SyncVar<Interface_ChoseCharacter.CharacterInfo> _characterInfo =
            new SyncVar<Interface_ChoseCharacter.CharacterInfo>(new Interface_ChoseCharacter.CharacterInfo());

        protected Camera _camera;
        protected IEnemy _enemy;
        /// <summary>
        /// EndAttack sets it back to true when the button is released.
        /// </summary>
        protected bool _canAttack = true;
        protected float _nextFireTime;

        public override void Init(IEnemy enemy, Camera camera)
        {
            _enemy = enemy;
            _camera = camera;
            Server_SetTeam(enemy.GetTeam());
        }

        [ServerRpc]
        private void Server_SetTeam(TeamType teamType)
        {
            _characterInfo.Value = new Interface_ChoseCharacter.CharacterInfo { TeamType = teamType };
        }

        public virtual bool CanAttack()
        {
            // All three must hold: the single-shot flag, the weapon in hand (_canUseWeapon from
            // SetInHand) and the fire-rate delay passed; _fireRate 0.2 allows at most five shots a
            // second.
            return _canAttack && _canUseWeapon && Time.time >= _nextFireTime;
        }

        public override void PerfomeAttack()
        {
            if (!IsOwner || !CanAttack())
                return;

            // Random.Range with ints excludes its upper bound, so (10, 20) gives 10 to 19 and (10,
            // 10) gives 10.
            Attack(Random.Range(_damage.x, _damage.y));
            _nextFireTime = Time.time + _fireRate;
        }

        public override void EndAttack()
        {
            _canAttack = true;
        }

        protected virtual void Attack(int damage)
        {
            // Viewport (0.5, 0.5) is the screen centre, so the shot follows the crosshair.
            Ray ray = _camera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
            Fire(new PreciseTick { Tick = TimeManager.Tick }, damage, ray.origin, ray.direction);
        }

        protected virtual void Fire(PreciseTick pt, int damage, Vector3 position = default, Vector3 forward = default)
        {
            if (_networkAnimator != null)
            {
                _networkAnimator.SetTrigger("Fire");
            }

            // The server RPC carries the client's ray and damage, which the server then resolves
            // as sent.
            Server_Attack(pt, position, forward, damage);
        }

        [ServerRpc]
        protected virtual void Server_Attack(PreciseTick pt, Vector3 position, Vector3 forward, int damage)
        {
            OnFire(pt, position, forward, damage);
        }

        /// <summary>
        /// Resolves a shot on the server.
        /// </summary>
        protected virtual void OnFire(PreciseTick pt, Vector3 position, Vector3 forward, int damage)
        {
        }

        protected virtual void OnSpawnMuzzleParticle()
        {
        }
    }
}
