/*
 * A magazine-fed raycast gun whose ammo count starts full, drops by a fixed amount per shot and is
 * pushed to the ammo UI on the client. Muzzle particle start and stop requests go from the owner
 * to the server, which relays them to observing clients. Reloading never happens here. CanAttack
 * also stops the muzzle effect once the magazine is empty.
 */
using UnityEngine;
using FishNet.Object;
using General.Interface;

namespace Game.Weapons.Shooting.Raycast
{
    public class RaycastGun_Fire : RaycastGun
    {
        protected override void OnAwake()
        {
            base.OnAwake();
            // Every instance starts with a full magazine.
            CurrentAmmo = MaxAmmo;
        }

        protected override void OnSpawnMuzzleParticle()
        {
            // Sent through the server rather than played directly, so the effect reaches every
            // observing client and not just the shooter.
            Server_PlayMuzzleParticle();
        }

        [ServerRpc]
        private void Server_PlayMuzzleParticle()
        {
            Observers_PlayMuzzleParticle();
        }

        [ObserversRpc(RunLocally = true, ExcludeServer = true)]
        private void Observers_PlayMuzzleParticle()
        {
            if (_muzzleParticle != null)
            {
                if (!_muzzleParticle.isPlaying)
                {
                    _muzzleParticle.Play();
                }
            }
        }

        protected override void PlayAudio()
        {
            // The isPlaying check skips a new one-shot while the previous clip is still sounding.
            if (_fireAudio != null && !_fireAudio.isPlaying)
            {
                _fireAudio.PlayOneShot(_fireClip, _fireVolume);
            }
        }

        public override void EndAttack()
        {
            Server_StopMuzzleParticle();
        }

        [ServerRpc] 
        private void Server_StopMuzzleParticle()
        {
            Observers_StopMuzzleParticle();
        }
        
        [ObserversRpc(RunLocally = true, ExcludeServer = true)]
        private void Observers_StopMuzzleParticle()
        {
            if (_muzzleParticle != null)
            {
                _muzzleParticle.Stop();
                // The fire audio is stopped here only when a muzzle particle is assigned.
                if (_fireAudio != null) _fireAudio.Stop();
            }
        }

        protected override void UseAmmo()
        {
            // Clamping keeps the count between 0 and MaxAmmo; for example, 3 rounds left with
            // _ammoPerShot of 5 gives 0, not -2.
            CurrentAmmo = Mathf.Clamp(CurrentAmmo - _ammoPerShot, 0, MaxAmmo);
            UpdateAmmoUi();
        }

        public override void UpdateAmmoUi()
        {
            // The UI is updated only where the client side is running and an ammo interface is
            // assigned.
            if (IsClientStarted && _ammoInterface != null)
            {
                _ammoInterface.Set(CurrentAmmo);
            }
        }

        public override bool NeedReload()
        {
            return false;
        }

        public override void PrepareReload()
        {
            return;
        }

        public override bool CanAttack()
        {
            // The result is built before _canAttack is updated below, so an empty magazine turns
            // _canAttack off only for the next call.
            var result = !IsReloading && Time.time >= _nextFireTime && _canAttack && _canUseWeapon;

             if (CurrentAmmo <= 0)
             {
                 _canAttack = false;
                 Server_StopMuzzleParticle();
             }
            else
            {
                _canAttack = true;
            }

             return result; 
        }
    }
}
