/*
 * A healing beam that links to one same-team Enemy hit by the ray and heals it at a fixed interval
 * while the link holds. OnHit picks the target; a repeating check then drops it if it moves beyond
 * _healingMaxDistance or if something else blocks the ray from the muzzle. Two coroutines, started
 * in OnEnable and stopped in OnDisable, drive the check and the heal ticks. Update moves the
 * particle beam and its force-field target to follow the link. _isHealingActive and _enemyMember
 * are changed locally and also pushed through a ServerRpc and an ObserversRpc, so clients show the
 * same beam.
 */
using UnityEngine;
using General.Interface;
using FishNet.Object;
using General;
using Game.Enemy;
using System.Collections;

namespace Game.Weapons.Shooting.Raycast
{
    public sealed class RaycastGun_HealingRay : RaycastGun
    {
        [SerializeField] private int _healingValue;
        [SerializeField] private float _healingMaxDistance = 10f;
        /// <summary>
        /// Seconds between range and line-of-sight checks; 0.1 gives about ten checks per second.
        /// </summary>
        [SerializeField] private float _raycastInterval = 0.1f;
        /// <summary>
        /// Seconds between heal ticks; each tick adds _healingValue once.
        /// </summary>
        [SerializeField] private float _interfvalHealing = 1f;
        
        [SerializeField] private ParticleSystem _healingParticle;
        [SerializeField] private ParticleSystemForceField _healingParticleForceFieldTarget;
        /// <summary>
        /// Offset added to the target's position so the force field sits above its pivot, one unit
        /// up by default.
        /// </summary>
        [SerializeField] private Vector3 _addablePositionEnemy = new Vector3(0, 1, 0);
        
        private Coroutine _raycastCoroutine;
        private Coroutine _healingCoroutine;
        
        /// <summary>
        /// The linked target; null means no beam and no healing.
        /// </summary>
        private Enemy.Enemy _enemyMember;
        private bool _isHealingActive = false;
        private RaycastHit[] _hits = new RaycastHit[5];

        private IEnumerator RaycastCoroutine()
        {
            while (true)
            {
                yield return new WaitForSeconds(_raycastInterval);
                RaycastHandler();
            }
        }
        
        private IEnumerator HealingCoroutine()
        {
            while (true)
            {
                yield return new WaitForSeconds(_interfvalHealing);
                HealingHandler();
            }
        }
        
        protected override void PlayAudio()
        {
            if (_fireAudio != null && !_fireAudio.isPlaying)
            {
                _fireAudio.PlayOneShot(_fireClip, _fireVolume);
            }
        }

        /// <summary>
        /// The null checks stop a second copy of either loop from starting; OnDisable clears both
        /// handles so the loops restart on the next enable.
        /// </summary>
        private void OnEnable()
        {
            if (_raycastCoroutine is null)
            {
                _raycastCoroutine = StartCoroutine(RaycastCoroutine());
            }

            if (_healingCoroutine is null)
            {
                _healingCoroutine = StartCoroutine(HealingCoroutine());
            }
        }

        private void OnDisable()
        {
            // Dropping the target stops healing while the gun is disabled.
            if (_enemyMember != null)
            {
                _enemyMember = null;
            }

            if (_raycastCoroutine != null)
            {
                StopCoroutine(_raycastCoroutine);
            }

            if (_healingCoroutine != null)
            {
                StopCoroutine(_healingCoroutine);
            }

            _raycastCoroutine = null;
            _healingCoroutine = null;
        }

        private void Start()
        {
            if (_healingParticle != null)
            {
                _healingParticle.Stop();
            }

            // Detached from the gun so that setting its world position in Update does not depend
            // on the gun's movement.
            _healingParticleForceFieldTarget.transform.parent = null;
        }

        public void OnDestroy()
        {
            if (_healingParticleForceFieldTarget != null)
            {
                // Once detached, the force field is no longer destroyed with the gun, so it is
                // destroyed explicitly here.
                Destroy(_healingParticleForceFieldTarget.gameObject);
            }
        }
        
        private void Update()
        {
            // Each frame the beam either follows the muzzle and the target, or stops with its
            // audio when there is no link or no particle system.
            if (_isHealingActive && _enemyMember != null && _healingParticle != null)
            {
                if (!_healingParticle.isPlaying)
                {
                    _healingParticle.Play();
                }

                _healingParticle.transform.position = _muzzle.position;

                if (_healingParticleForceFieldTarget != null)
                {
                    _healingParticleForceFieldTarget.transform.position = _enemyMember.transform.position + _addablePositionEnemy;
                }
            }
            else if (_healingParticle != null)
            {
                _healingParticle.Stop();
                if (_fireAudio != null) _fireAudio.Stop();
            }
        }

        private void RaycastHandler()
        {
            // With no target, the active flag is cleared, and the server tells clients to stop
            // only if healing was active.
            if (_enemyMember == null)
            {
                if (_isHealingActive)
                {
                    _isHealingActive = false;
                    if (IsServerInitialized)
                    {
                        RpcUpdateHealingState(false);
                    }
                }
                
                return;
            }

            LayerMask mask = ~((1 << 12) | (1 << 13));
            Vector3 origin = _muzzle.position;
            float distanceToMember = Vector3.Distance(origin, _enemyMember.transform.position);
            
            // Out of range ends the link; for example, with the default 10, a target 12 units from
            // the muzzle is dropped.
            if (distanceToMember > _healingMaxDistance)
            {
                Debug.Log("Distance invoke - союзник слишком далеко");
                _enemyMember = null;
                _isHealingActive = false;
                if (IsServerInitialized)
                {
                    RpcUpdateHealingState(false);
                }
                return;
            }
            
            // Without a collider on the Enemy's own object, the link is kept with no line-of-sight
            // test.
            Collider enemyCollider = _enemyMember.GetComponent<Collider>();
            if (enemyCollider == null)
            {
                return;
            }
            
            // Aiming at the nearest point on the target's collider and casting only as far as the
            // target's pivot distance means a hit before that point is what gets tested.
            Vector3 enemyCenter = enemyCollider.ClosestPoint(origin);
            Vector3 directionToEnemy = (enemyCenter - origin).normalized;
            
            bool hasLineOfSight = Physics.Raycast(origin, directionToEnemy, out RaycastHit hit, distanceToMember, mask, QueryTriggerInteraction.Ignore);
            
            Debug.DrawLine(origin, enemyCenter, Color.red, 10f);
            
            if (hasLineOfSight && hit.collider != null)
            {
                Debug.Log($"Hit obstacle: {hit.collider.gameObject.name}");
                
                // A hit on any GameObject other than the target counts as an obstacle and ends the
                // link.
                if (hit.collider.gameObject != _enemyMember.gameObject)
                {
                    OnObstacleDetected();
                    return;
                }
            }
        }
        
        private void OnObstacleDetected()
        {
            Debug.Log("Raycast в стену - прерываем луч");
            _enemyMember = null; 
            _isHealingActive = false;
            if (IsServerInitialized)
            {
                RpcUpdateHealingState(false);
            }
        }

        protected override LayerMask GetLayerToCast()
        {
            // The mask holds every layer except one: LayerRaycastSecondTeam when this character is
            // Blue, otherwise LayerRaycastFirstTeam.
            return ~(1 << (_characterInfo.Value.TeamType == TeamType.Blue ?
                General.GeneralFunc.Instance.Const.LayerRaycastSecondTeam :
                General.GeneralFunc.Instance.Const.LayerRaycastFirstTeam));
        }

        protected override void UseAmmo()
        {
            // Uses no ammo; calls Set with no count, and does nothing if no InterfaceManager
            // instance exists.
            InterfaceManager.Instance?.MainGame.Ammo.Set();
        }

        /// <summary>
        /// Runs on every instance whose coroutine is active and which has a target, adding
        /// _healingValue to the target each tick.
        /// </summary>
        private void HealingHandler()
        {
            if (_enemyMember != null)
            {
                Debug.Log("Healing invoke");
                _enemyMember.AddHealth(_healingValue);

                // Only the owner spawns the floating number, so it appears once per tick on that
                // client.
                if (IsOwner)
                {
                    General.GeneralFunc.Instance.SpawnHealthNumber(_enemyMember.transform.position, _healingValue);
                }
            }
        }
        
        /// <summary>
        /// Clears the link locally first, then asks the server to clear it and relay the stop to
        /// clients.
        /// </summary>
        public override void EndAttack() 
        {
            _enemyMember = null;
            _isHealingActive = false; 
            Server_UpdateHealingState(false);
            base.EndAttack();
        }

        [ServerRpc]
        private void Server_UpdateHealingState(bool isActive, Enemy.Enemy target = null)
        {
            _isHealingActive = isActive;
            _enemyMember = target;
            RpcUpdateHealingState(isActive, target);
        }
        
        protected override void OnHit(RaycastHit hit, int damage)
        {
            // Hits beyond the healing range are ignored and leave the current link unchanged.
            if (hit.distance > _healingMaxDistance)
            {
                return;
            }

            Enemy.Enemy enemy = hit.transform.GetComponentInChildren<Enemy.Enemy>();
            
            // With no Enemy found, the null-conditional comparison is false, so teamEquals is
            // false.
            bool teamEquals = enemy?.GetTeam() == _characterInfo.Value.TeamType;

            // An Enemy on the shooter's own root object is never chosen, so the gun cannot heal
            // its carrier.
            if (enemy != null && enemy.transform.gameObject == base.transform.root.gameObject)
            {
                return;
            }

            // Hitting the current target again returns early, so no repeat RPC is sent; a null hit
            // with no target also ends here.
            if (enemy == _enemyMember)
            {
                return;
            }
            
            if (enemy != null && teamEquals)
            {
                _enemyMember = enemy;
                _isHealingActive = true;
                
                if (IsServerInitialized)
                {
                    RpcUpdateHealingState(true, enemy);
                }
            }
        }

        /// <summary>
        /// Clients replace their local state with the server's and start or stop the beam and audio
        /// right away, without waiting for Update.
        /// </summary>
        [ObserversRpc(ExcludeServer = true)]
        private void RpcUpdateHealingState(bool isActive, Enemy.Enemy target = null)
        {
            _isHealingActive = isActive;
            _enemyMember = target;

            if (!isActive)
            {
                Debug.Log("RPC: Исцеление прекращено");
                if (_fireAudio != null) _fireAudio.Stop();
                _healingParticle.Stop();
            }
            else
            {
                _healingParticle.Play();
                Debug.Log($"RPC: Исцеление активировано для: {(target != null ? target.name : "null")}");
            }
        }
    }
}
