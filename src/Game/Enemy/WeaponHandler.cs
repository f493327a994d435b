/*
 * Gives a player its hero's weapons and routes the owner's input to the one in hand. Init must run
 * first: it stores the handlers, finds the cameras, subscribes to input and asks the server to
 * spawn the weapons. The server instantiates them under Parent with the player's owner and sends
 * the array to every observer, buffered so later joiners get it too, and each client then puts
 * weapon 0 in hand. A switch goes owner to server to observers, so every client runs SetCurrent
 * and shows the same weapon, while only the owner sets up cameras and the ammo panel.
 */
using System.Collections.Generic;
using FishNet.Object;
using Game.Weapons;
using Game.Weapons.Shooting.Raycast;
using General;
using Online.Player;
using UnityEngine;

namespace Game.Enemy
{
    /// <summary>
    /// Spawns the hero's weapons under Parent, keeps one in hand (keys 1-3 and the wheel switch) and passes
    /// the owner's fire, reload and scope input to it while the state handler allows attacking.
    /// </summary>
    public class WeaponHandler : NetworkBehaviour, IWeaponHandler
    {
        [field: SerializeField] public Transform Parent { get; private set; }
        [SerializeField] private ArmIKHelper _armIKHelper;

        private IInputHandler _inputHandler;
        private IStateHandler _stateHandler;
        private IEnemy _enemy;
        private Camera _mainCamera;
        private Camera _weaponCamera;
        /// <summary>
        /// Empty rather than null so Switch and Respawn do nothing before the weapons arrive from
        /// the server.
        /// </summary>
        private Weapon[] _weapons = new Weapon[0];
        /// <summary>
        /// -1 means no weapon in hand yet; Current is then null, which the input handlers check
        /// with the null-conditional operator.
        /// </summary>
        private int _currentIndex = -1;

        private Weapon Current => _currentIndex < 0 ? null : _weapons[_currentIndex];

        public void Init(IInputHandler inputHandler, WeaponConfig weaponConfig, IStateHandler stateHandler, IEnemy enemy)
        {
            _inputHandler = inputHandler;
            _stateHandler = stateHandler;
            _enemy = enemy;

            // The player's camera is under the player by now; a weapon camera, when there is one, under it.
            Camera[] cameras = transform.root.GetComponentInChildren<Camera>().GetComponentsInChildren<Camera>();
            // GetComponentsInChildren lists the found camera itself first, so index 0 is the main
            // camera; with no weapon camera the last entry is that same camera and both fields
            // point to it.
            _mainCamera = cameras[0];
            _weaponCamera = cameras[cameras.Length - 1];

            Subscribe();
            // The hero goes to the server as its index in the hero list, found by comparing each
            // hero's WeaponConfig reference with the given one.
            Server_SpawnWeapons(GeneralFunc.Instance.Hero.Configs.FindIndex(x => x.WeaponConfig == weaponConfig));
        }

        private void OnDestroy()
        {
            Unsubscribe();
        }

        private void Subscribe()
        {
            _inputHandler.OnPressShootEvent += OnPressShoot;
            _inputHandler.OnUnPressShootEvent += OnUnPressShoot;
            _inputHandler.OnReloadEvent += OnReload;
            _inputHandler.OnRightMouseDownEvent += OnRightMouseDown;
            _inputHandler.OnRightMouseUpEvent += OnRightMouseUp;
            _inputHandler.OnSwitchNumberKeyEvent += OnSwitchNumberKey;
            _inputHandler.OnSwitchNumberNextKeyEvent += OnSwitchNext;
            _inputHandler.OnSwitchNumberPreviousKeyEvent += OnSwitchPrevious;
        }

        private void Unsubscribe()
        {
            // Guards OnDestroy on an object whose Init never ran.
            if (_inputHandler == null)
                return;

            _inputHandler.OnPressShootEvent -= OnPressShoot;
            _inputHandler.OnUnPressShootEvent -= OnUnPressShoot;
            _inputHandler.OnReloadEvent -= OnReload;
            _inputHandler.OnRightMouseDownEvent -= OnRightMouseDown;
            _inputHandler.OnRightMouseUpEvent -= OnRightMouseUp;
            _inputHandler.OnSwitchNumberKeyEvent -= OnSwitchNumberKey;
            _inputHandler.OnSwitchNumberNextKeyEvent -= OnSwitchNext;
            _inputHandler.OnSwitchNumberPreviousKeyEvent -= OnSwitchPrevious;
        }

        [ServerRpc]
        private void Server_SpawnWeapons(int heroIndex)
        {
            List<Weapon> prefabs = GeneralFunc.Instance.Hero.Configs[heroIndex].WeaponConfig.Weapons;
            var weapons = new Weapon[prefabs.Count];

            for (int i = 0; i < prefabs.Count; i++)
            {
                weapons[i] = Instantiate(prefabs[i], Parent);
                // Spawned with the player's owner, so on the owner's client each weapon reports
                // IsOwner and its shots pass the owner checks.
                Spawn(weapons[i].gameObject, Owner);
            }

            Observers_SetWeapons(weapons);
        }

        /// <summary>
        /// BufferLast makes clients that join later receive the latest array as well.
        /// </summary>
        [ObserversRpc(BufferLast = true)]
        private void Observers_SetWeapons(Weapon[] weapons)
        {
            _weapons = weapons;

            // Only the owner's copy gets the player and cameras; on other clients the weapons are
            // only shown.
            if (IsOwner)
            {
                foreach (Weapon weapon in weapons)
                {
                    weapon.Init(_enemy, _mainCamera);

                    if (weapon is RaycastGun_Scope scope)
                    {
                        scope.Init(_mainCamera, _weaponCamera);
                    }
                }
            }

            // Every client starts with the first weapon in hand.
            SetCurrent(0);
        }

        private void Switch(int index)
        {
            if (_weapons.Length == 0)
                return;

            // Wraps in both directions: with 3 weapons, previous from 0 gives (-1 + 3) % 3 = 2 and
            // next from 2 gives (3 + 3) % 3 = 0; with 2 weapons key 3 asks for 2, which becomes 0.
            index = (index + _weapons.Length) % _weapons.Length;

            if (index == _currentIndex)
                return;

            // The old weapon's fire and right-mouse hold are released here, since once Current
            // changes its release events no longer reach it.
            Current.EndAttack();
            Current.ResetRightMouse();
            // The change goes through the server so every observer, including later joiners
            // through the buffer, shows the same weapon.
            Server_SetCurrent(index);
        }

        [ServerRpc]
        private void Server_SetCurrent(int index)
        {
            Observers_SetCurrent(index);
        }

        [ObserversRpc(BufferLast = true)]
        private void Observers_SetCurrent(int index)
        {
            SetCurrent(index);
        }

        private void SetCurrent(int index)
        {
            _currentIndex = index;

            for (int i = 0; i < _weapons.Length; i++)
            {
                // SetInHand deactivates every other weapon's GameObject and blocks its use.
                _weapons[i].SetInHand(i == index);
            }

            // Moves the arms' IK targets to the grip points of the new weapon.
            _armIKHelper.SetNew(Current.PointLeftArm, Current.PointRightArm);

            if (IsOwner)
            {
                Current.UpdateAmmoUi();
            }
        }

        public void Respawn()
        {
            foreach (Weapon weapon in _weapons)
            {
                weapon.Respawn();
            }

            // Redraws the ammo of the weapon in hand after the refills; skipped while no weapon is
            // set.
            Current?.UpdateAmmoUi();
        }

        private void OnPressShoot()
        {
            // Only starting an attack or aim is gated by the state handler; releases always pass,
            // so a hold begun earlier can end.
            if (_stateHandler.CanAttack)
            {
                Current?.PerfomeAttack();
            }
        }

        private void OnUnPressShoot()
        {
            Current?.EndAttack();
        }

        private void OnReload()
        {
            // For a RaycastGun NeedReload means not already reloading and the magazine not full,
            // so repeated presses start no second reload.
            if (Current != null && Current.NeedReload())
            {
                Current.PrepareReload();
            }
        }

        private void OnRightMouseDown()
        {
            if (_stateHandler.CanAttack)
            {
                Current?.RightMouseDown();
            }
        }

        private void OnRightMouseUp()
        {
            Current?.RightMouseUp();
        }

        private void OnSwitchNumberKey(InputData inputData)
        {
            // Key 1 gives 0, key 2 gives 1, anything else 2; an index past the last weapon wraps
            // in Switch.
            Switch(inputData.IsKey1 ? 0 : inputData.IsKey2 ? 1 : 2);
        }

        private void OnSwitchNext()
        {
            Switch(_currentIndex + 1);
        }

        private void OnSwitchPrevious()
        {
            Switch(_currentIndex - 1);
        }
    }
}
