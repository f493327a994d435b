/*
 * Fires hitscan shots from the owner's camera and resolves them on the server. PerfomeAttack, on
 * the owner, rolls the damage, splits it across _shotCount rays, spends ammo and asks the server
 * to play the shot sound; each ray reaches OnFire on the server through WeaponShooting. OnHit
 * damages a player of another team, credited to the shooter's network object, sends the damage
 * number to the owner's client and adds a damage-over-time effect when _effectToApply is set.
 * Reloading is a coroutine that blocks attacks for _reloadTime, then refills the magazine and the
 * ammo panel.
 */
using System.Collections;
using FishNet.Connection;
using FishNet.Managing.Timing;
using FishNet.Object;
using Game.Enemy;
using Game.Enemy.Effects;
using General;
using General.Interface;
using UnityEngine;

namespace Game.Weapons.Shooting.Raycast
{
    /// <summary>
    /// A hitscan gun with a magazine reloaded by R. The server casts the owner's ray; OnHit damages an
    /// enemy once, shows the number to the shooter and puts the weapon's effect on the target.
    /// </summary>
    public class RaycastGun : WeaponShooting
    {
        [SerializeField] private int _maxAmmo = 30;
        [SerializeField] protected int _ammoPerShot = 1;
        [SerializeField] private float _reloadTime = 1.5f;
        [SerializeField] protected int _shotCount = 1;
        [SerializeField] protected Transform _muzzle;
        [SerializeField] protected ParticleSystem _muzzleParticle;
        [SerializeField] protected AudioSource _fireAudio;
        [SerializeField] protected AudioClip _fireClip;
        [SerializeField] protected float _fireVolume = 1f;

        /// <summary>
        /// Set only in Init, which WeaponHandler calls on the owner, so it stays null on other
        /// clients and UpdateAmmoUi skips them.
        /// </summary>
        protected Interface_MainGame.Interface_Ammo _ammoInterface;

        public int CurrentAmmo { get; protected set; }
        public int MaxAmmo => _maxAmmo;
        public bool IsReloading { get; private set; }

        protected override void OnAwake()
        {
            base.OnAwake();
            // Each gun starts with a full magazine.
            CurrentAmmo = MaxAmmo;
        }

        public override void Init(IEnemy enemy, Camera camera)
        {
            base.Init(enemy, camera);
            _ammoInterface = InterfaceManager.Instance.MainGame.Ammo;
        }

        public override void SetInHand(bool value)
        {
            // Hiding the gun stops its reload coroutine, so a reload cut short is dropped.
            IsReloading = false;
            base.SetInHand(value);
        }

        public override void Respawn()
        {
            CurrentAmmo = MaxAmmo;
            IsReloading = false;
        }

        public override bool CanAttack()
        {
            // Adds the reload and ammo checks to the base rules: with _ammoPerShot 1 and
            // CurrentAmmo 0 this is false, while a gun with _ammoPerShot 0 never runs out.
            return base.CanAttack() && !IsReloading && CurrentAmmo >= _ammoPerShot;
        }

        public override void PerfomeAttack()
        {
            if (!IsOwner || !CanAttack())
                return;

            OnSpawnMuzzleParticle();
            // Damage is rolled once and split with integer division, dropping the remainder: a
            // roll of 25 with 4 shots gives 6 per ray, 24 in all.
            int damagePerShot = Random.Range(_damage.x, _damage.y) / _shotCount;

            for (int i = 0; i < _shotCount; i++)
            {
                // Each ray goes through Attack, so all of them share the same camera ray and tick.
                Attack(damagePerShot);
            }

            UseAmmo();
            PlayFireAudio();
            // The fire-rate delay applies once per attack, however many rays it fired.
            _nextFireTime = Time.time + _fireRate;
        }

        protected virtual void UseAmmo()
        {
            // Clamped so the count never goes below zero.
            CurrentAmmo = Mathf.Max(CurrentAmmo - _ammoPerShot, 0);
            UpdateAmmoUi();
        }

        /// <summary>
        /// A gun that spends no ammo (the healing ray) shows none.
        /// </summary>
        public override void UpdateAmmoUi()
        {
            if (IsClientStarted && _ammoInterface != null)
            {
                if (_ammoPerShot == 0)
                {
                    _ammoInterface.Set();
                }
                else
                {
                    _ammoInterface.Set(CurrentAmmo, MaxAmmo);
                }
            }
        }

        public override bool NeedReload()
        {
            return !IsReloading && CurrentAmmo < MaxAmmo;
        }

        public override void PrepareReload()
        {
            // Not guarded here; WeaponHandler calls it only when NeedReload is true.
            StartCoroutine(ReloadCoroutine());
        }

        private IEnumerator ReloadCoroutine()
        {
            // Set before the wait so CanAttack and NeedReload refuse until the magazine is
            // refilled.
            IsReloading = true;
            yield return new WaitForSeconds(_reloadTime);
            CurrentAmmo = MaxAmmo;
            IsReloading = false;
            UpdateAmmoUi();
        }

        protected override void OnSpawnMuzzleParticle()
        {
            if (_muzzleParticle != null)
            {
                _muzzleParticle.Play();
            }
        }

        protected virtual void PlayAudio()
        {
            if (_fireAudio != null)
            {
                _fireAudio.PlayOneShot(_fireClip, _fireVolume);
            }
        }

        /// <summary>
        /// Every player hears the shot.
        /// </summary>
        protected void PlayFireAudio()
        {
            // The owner asks the server, which relays the shot to the observers so each plays the
            // sound.
            Server_PlayFireAudio();
        }

        [ServerRpc]
        private void Server_PlayFireAudio()
        {
            Observers_PlayFireAudio();
        }

        [ObserversRpc(RunLocally = true, ExcludeServer = true)]
        private void Observers_PlayFireAudio()
        {
            PlayAudio();
        }

        /// <summary>
        /// Everything but the shooter's own team.
        /// </summary>
        protected virtual LayerMask GetLayerToCast()
        {
            // Blue shooters mask out the first team layer, all others the second; for a team layer
            // n the mask has every bit set except bit n, so the ray passes through the shooter's
            // own team.
            return ~(1 << (_characterInfo.Value.TeamType == TeamType.Blue ?
                GeneralFunc.Instance.Const.LayerRaycastFirstTeam :
                GeneralFunc.Instance.Const.LayerRaycastSecondTeam));
        }

        protected override void OnFire(PreciseTick pt, Vector3 position, Vector3 forward, int damage)
        {
            // Runs on the server; the ray has no range limit and passes through trigger colliders.
            if (Physics.Raycast(position, forward, out RaycastHit hit, Mathf.Infinity, GetLayerToCast(),
                    QueryTriggerInteraction.Ignore))
            {
                OnHit(hit, damage);
            }
        }

        protected virtual void OnHit(RaycastHit hit, int damage)
        {
            // The hit collider may be any child of the target, so the IEnemy is looked up through
            // its parents.
            IEnemy enemy = hit.collider.GetComponentInParent<IEnemy>();

            // Hits on non-players and on the shooter's own team deal no damage; the team is the
            // synced value set through Server_SetTeam.
            if (enemy == null || enemy.GetTeam() == _characterInfo.Value.TeamType)
                return;

            // Only the owner's client gives the weapon its player; the server finds it above the weapon.
            if (_enemy == null)
            {
                _enemy = transform.root.GetComponentInChildren<IEnemy>();
            }

            NetworkObject shooter = _enemy.GetNetworkObject();
            enemy.ApplyDamage(new DamageData(damage, shooter));
            // Only the shooter's client sees the damage number.
            Target_SpawnNumber(Owner, hit.point, damage);

            if (_effectToApply == EffectType.None)
                return;

            // The EffectHandler is searched from the hit object's root, and the effect's values by
            // type in the shared constants; if either is missing no effect is added.
            var effectHandler = hit.collider.transform.root.GetComponentInChildren<EffectHandler>();
            var effect = GeneralFunc.Instance.Const.Effects.Find(x => x.EffectType == _effectToApply);

            if (effectHandler != null && effect != null)
            {
                // Each hit registers a new EffectDamagable whose ticks are credited to the same
                // shooter.
                effectHandler.Register(new EffectInfo(new EffectDamagable(_effectToApply, effect.EffectData, shooter), shooter));
            }
        }

        [TargetRpc]
        private void Target_SpawnNumber(NetworkConnection connection, Vector3 position, int damage)
        {
            GeneralFunc.Instance.SpawnNumber(position, damage);
        }
    }
}
