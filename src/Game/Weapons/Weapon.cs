using FishNet.Object;
using Game.Enemy;
using General.Interface;
using UnityEngine;

namespace Game.Weapons
{
    /// <summary>
    /// A weapon of a hero. WeaponHandler spawns the hero's weapons and keeps one in hand: only that one
    /// is active and takes the owner's input.
    /// </summary>
    public abstract class Weapon : NetworkBehaviour
    {
        [SerializeField] private Sprite _sprite;
        [SerializeField] private Transform _pointLeftArm;
        [SerializeField] private Transform _pointRightArm;

        protected bool _canUseWeapon;

        public Sprite Sprite => _sprite;
        public Transform PointLeftArm => _pointLeftArm;
        public Transform PointRightArm => _pointRightArm;

        public override void Awake()
        {
            base.Awake();
            OnAwake();
        }

        protected virtual void OnAwake()
        {
        }

        /// <summary>
        /// Called on the owner once the weapon is spawned, with the owner's player and camera.
        /// </summary>
        public virtual void Init(IEnemy enemy, Camera camera)
        {
        }

        public virtual void SetInHand(bool value)
        {
            _canUseWeapon = value;
            gameObject.SetActive(value);
        }

        public abstract void PerfomeAttack();

        public virtual void EndAttack()
        {
        }

        public virtual void RightMouseDown()
        {
        }

        public virtual void RightMouseUp()
        {
        }

        public virtual void ResetRightMouse()
        {
        }

        public virtual bool NeedReload()
        {
            return false;
        }

        public virtual void PrepareReload()
        {
        }

        /// <summary>
        /// A weapon without ammo hides the ammo panel.
        /// </summary>
        public virtual void UpdateAmmoUi()
        {
            InterfaceManager.Instance.MainGame.Ammo.Set();
        }

        public virtual void Respawn()
        {
        }
    }
}
