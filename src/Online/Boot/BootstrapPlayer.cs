/*
 * Sets up a networked player object after it starts on a client. Every copy gets the same capsule
 * size, but only the owner enables input and runs a one-time Init. Init turns off the spawner's
 * scene camera, creates the owner's own camera and hands the shared input handler, state handler,
 * enemy component and current hero config to each sub-handler. The owner then applies movement
 * values and asks the server to set its skin. The server applies hero meshes and team pants and
 * relays them to observers through a buffered RPC, so clients that join later also see the skin.
 */
using System;
using FishNet.Managing.Logging;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using General;
using General.Interface;
using KinematicCharacterControllerNetworked;
using KinematicCharacterControllerNetworked.Examples;
using UnityEngine;
using FishNet.Connection;
using Game.Enemy;
using Game.Enemy.Effects;
using Game.Loop;
using MasterServerToolkit.Networking;
using Game.Weapons;
using Weapon = Game.Weapons.Weapon;

namespace Online.Boot
{
    public class BootstrapPlayer : NetworkBehaviour
    {
        /// <summary>
        /// Holds the shorts renderer and the two team materials; the RPCs pick Blue or Red from the
        /// player's TeamType.
        /// </summary>
        [Serializable]
        private class Pants
        {
            [SerializeField] private SkinnedMeshRenderer _skinShorts;
            [SerializeField] private Material _blue;
            [SerializeField] private Material _red;
            public Material Blue => _blue;
            public Material Red => _red;
            public SkinnedMeshRenderer SkinShorts => _skinShorts;
        }
        #region Serialized
        [SerializeField] private GameObject _camera;
        [SerializeField] private KinematicCharacterSystemNetworked _system;
        [SerializeField] private KinematicCharacterMotorNetworked _motor;
        [SerializeField] private ExampleCharacterControllerNetworked _characterController;
        [SerializeField] private ExamplePlayerNetworked _examplePlayer;
        [SerializeField] private global::Game.Enemy.Enemy _enemy;
        [SerializeField] private Player.AnimationHandler _animationHandler;
        [SerializeField] private NicknameView _nicknameView;
        [SerializeField] private SkinnedMeshRenderer _mainRenderer;
        [SerializeField] private Pants _pants;
        [SerializeField] private SkinnedMeshRenderer _armRenderer;
        [SerializeField] private Transform _parentSetCamera;
        [SerializeField] private Player.InputHandler _inputHandler;
        [SerializeField] private WeaponHandler _weaponHandler;
        [SerializeField] private EffectHandler _effectHandler;
        [SerializeField] private StateHandler _stateHandler;
        [SerializeField] private PlayerHoverDetector _playerHoverDetector;
        [SerializeField] private Animator _animator;
        #endregion
        /// <summary>
        /// Guards Init so a repeated OnStartClient does not create a second camera or wire the
        /// handlers twice.
        /// </summary>
        private bool _isInit;
        
        public override void OnStartClient()
        {
            SetCapsule();
            // Every copy of the player runs this, but only the owning client reads local input.
            _inputHandler.enabled = IsOwner;
            if (IsOwner && !_isInit)
            {
                Init();
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
        }
        
        private void SetCapsule()
        {
            // Runs for owner and non-owner copies alike, so every client's copy has the same
            // collision capsule.
            _motor.SetCapsuleDimensions(0.43f, 2.0f, 0.43f);
        }

        public void Init()
        {
            // The scene camera is switched off before the player's own camera is instantiated, so
            // only one camera and audio listener stay active.
            PlayerSpawnerOnline.Instance.DisableCamera();
            GameObject obj = Instantiate(_camera);
            InterfaceManager interfaceManager = InterfaceManager.Instance;
            // The owner sees only the arm mesh, which gives a first-person view.
            _mainRenderer.enabled = false;
            _armRenderer.enabled = true;
            _examplePlayer.Init(obj.GetComponent<Camera>(), _parentSetCamera, _stateHandler);
            // The enemy component is initialized first because the weapon handler, the interface
            // manager and the effect handler are all given it next.
            _enemy.Init(interfaceManager.Character.Info, _inputHandler);
            _weaponHandler.Init(_inputHandler, interfaceManager.Character.Hero.CurrentHeroConfig.WeaponConfig, _stateHandler,
                _enemy);
            interfaceManager.Init(_enemy, _weaponHandler);
            _animationHandler.Init(_inputHandler);
            _effectHandler.Init(_enemy);
            _stateHandler.Init(_inputHandler);

            // The skin is set through the server, so every peer sees the hero and team chosen on
            // this client.
            SetSkin();
            SetMovement();
            _nicknameView.Init();
            // The hover detector is optional; when it is present, only the owner runs it.
            if (_playerHoverDetector != null)
            {
                _playerHoverDetector.enabled = IsOwner;
            }
            
            _isInit = true;
        }

        private void SetSkin()
        {
            Server_SetSkin(InterfaceManager.Instance.Character.Hero.CurrentHeroIndex, InterfaceManager.Instance.Character.Info.TeamType);
        }

        [ServerRpc]
        private void Server_SetSkin(int index, TeamType teamType)
        {
            Debug.Log(GeneralFunc.Instance.Hero.Configs[index]);
            // The hero index comes from the client's RPC and selects the body and arm meshes from
            // the shared hero config list.
            _mainRenderer.sharedMesh = GeneralFunc.Instance.Hero.Configs[index].MainMesh;
            _armRenderer.sharedMesh  = GeneralFunc.Instance.Hero.Configs[index].ArmMesh;
            var pants = teamType == TeamType.Blue ? _pants.Blue : _pants.Red;
            _pants.SkinShorts.material = pants;
            // Renderer.materials returns an array copy, so the modified array must be assigned
            // back. Slot 1 is replaced only when the body has at least two materials.
            var materials = _mainRenderer.materials;
            if (materials.Length > 1)
            {
                materials[1] = pants;
                _mainRenderer.materials = materials;
            }
            // The server applies the skin to its own copy and then relays the same values to
            // clients.
            ObserversRpc_SetSkin(index, teamType);
        }

        /// <summary>
        /// BufferLast makes a client that joins later receive the most recent skin call for this
        /// object.
        /// </summary>
        [ObserversRpc(RunLocally = true, BufferLast = true, ExcludeServer = true)]
        private void ObserversRpc_SetSkin(int index, TeamType teamType)
        {
            _mainRenderer.sharedMesh = GeneralFunc.Instance.Hero.Configs[index].MainMesh;
            _armRenderer.sharedMesh  = GeneralFunc.Instance.Hero.Configs[index].ArmMesh;
            var pants = teamType == TeamType.Blue ? _pants.Blue : _pants.Red;
            _pants.SkinShorts.material = pants;
            var materials = _mainRenderer.materials;
            if (materials.Length > 1)
            {
                materials[1] = pants;
                _mainRenderer.materials = materials;
            }
            if (IsOwner)
            {
                // The owner also hides its shorts, because it sees only its arms.
                _pants.SkinShorts.enabled = false;
            }
        }

        private void SetMovement()
        {
            // Movement and arm-swing speed come from the hero config selected in the interface, so
            // changing the hero changes how the character handles.
            var config = InterfaceManager.Instance.Character.Hero.CurrentHeroConfig;
            _characterController.MaxStableMoveSpeed = config.MaxStableMoveSpeed;
            _characterController.MaxAirMoveSpeed = config.MaxAirMoveSpeed;
            _characterController.AirAccelerationSpeed = config.MaxAccelerationSpeed;
            _characterController.Drag = config.Drag;
            _characterController.AllowDoubleJump = config.AllowDoubleJump;
            _characterController.JumpUpSpeed = config.JumpUpSpeed;
            _animator.SetFloat("ArmSwingSpeed", config.ArmSwingSpeed);
        }
    }
}
