/*
 * Runs a spectator panel that shows a teammate's name and health and points the orbital camera at
 * that teammate or at one of the map's camera points. Calling SetCanSwitch(true) gathers the
 * teammates and picks the first view. From then on, each left click in Update calls GoNextPoint,
 * which steps through the teammates, then the current map's camera points, then back to the
 * teammates. Enabling this panel hides the main game HUD, and disabling it brings the HUD back and
 * stops switching.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Enemy;
using Game.Loop;
using KinematicCharacterControllerNetworked;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class Interface_InfoKill : Interface_Base
    {
        [SerializeField] private Image _imageBackground;
        [SerializeField] private Text _textName;
        [SerializeField] private Text _textHealth;

        /// <summary>
        /// Gates click-to-switch; it is set only through SetCanSwitch, which also rebuilds the
        /// teammate list when turned on.
        /// </summary>
        public bool CanSwitch { get; private set; }

        private List<KinematicCharacterSystemNetworked> _players = new List<KinematicCharacterSystemNetworked>();
        private int _currentPlayerIndex = 0;
        private int _currentPointIndex = 0;
        /// <summary>
        /// True while clicks step through _players, false while they step through the camera
        /// points.
        /// </summary>
        private bool _isViewingPlayers = true;

        private void Awake()
        {
        }

        void Update()
        {
            if (CanSwitch && Input.GetMouseButtonDown(0))
            {
                Debug.Log("Click");
                GoNextPoint();
            }
        }

        public override void Enable()
        {
            base.Enable();
            InterfaceManager.Instance?.MainGame?.Disable();
        }

        public override void Disable()
        {
            base.Disable();
            InterfaceManager.Instance?.MainGame?.Enable();
            SetCanSwitch(false);
        }

        public void Set(string name, int health)
        {
            GeneralFunc.Constants constants = GeneralFunc.Instance.Const;
            // The background colour follows the local character's team, not the team of the player
            // being viewed.
            _imageBackground.color = InterfaceManager.Instance.Character.Info.TeamType == TeamType.Blue
                ? constants.ColorBlueTeam : constants.ColorRedTeam;

            _textName.text = name;
            _textHealth.text = health.ToString();
        }

        public void SetCanSwitch(bool value)
        {
            CanSwitch = value;
            if (value)
            {
                _players.Clear();

                // Teammates are the networked characters whose child Enemy reports the same team
                // as the local character.
                var networkPlayers = FindObjectsOfType<KinematicCharacterSystemNetworked>().ToList();

                foreach (var networkPlayer in networkPlayers)
                {
                    var enemy = networkPlayer.GetComponentInChildren<Game.Enemy.Enemy>();
                    if (enemy != null && enemy.GetTeam() == InterfaceManager.Instance?.Character?.Info?.TeamType)
                    {
                        _players.Add(networkPlayer);
                    }
                }

                var cameraPoints = LoadCameraPoints();

                _currentPlayerIndex = 0;
                _currentPointIndex = 0;
                // With no teammates the view starts on camera point 0; with neither teammates nor
                // points, the camera is not moved.
                _isViewingPlayers = _players.Count > 0;

                if (_players.Count > 0)
                {
                    UpdatePlayerInfo(_players[0]);
                }
                else if (cameraPoints.Count > 0)
                {
                    SwitchToCameraPoint(0);
                }
            }
        }
        
        private void GoNextPoint()
        {
            // Example with 2 teammates and 3 points: player 0, player 1, then the index wraps to 0
            // and the points take over at point 0, 1, 2, then that index wraps and the view
            // returns to player 0. With no points the wrap stays on the players; with no teammates
            // the points loop on their own.
            var cameraPoints = LoadCameraPoints();

            if (_isViewingPlayers)
            {
                if (_players.Count > 0)
                {
                    _currentPlayerIndex = (_currentPlayerIndex + 1) % _players.Count;

                    if (_currentPlayerIndex == 0 && cameraPoints.Count > 0)
                    {
                        SwitchToCameraPoints();
                    }
                    else
                    {
                        var player = _players[_currentPlayerIndex];
                        // A teammate destroyed since the list was built compares equal to null in
                        // Unity, so that click leaves the camera where it is.
                        if (player == null) return;
                        UpdatePlayerInfo(player);
                    }
                }
                else
                {
                    SwitchToCameraPoints();
                }
            }
            else
            {
                if (cameraPoints.Count > 0)
                {
                    _currentPointIndex = (_currentPointIndex + 1) % cameraPoints.Count;

                    if (_currentPointIndex == 0 && _players.Count > 0)
                    {
                        SwitchToPlayers();
                        return;
                    }

                    SwitchToCameraPoint(_currentPointIndex);
                }
            }
        }

        private void UpdatePlayerInfo(KinematicCharacterSystemNetworked player)
        {
            if (player == null) return;
            
            var name = player.GetComponentInChildren<NicknameView>().Nickname.Value;
            var health = player.GetComponentInChildren<Game.Enemy.Enemy>().GetCurrentHealth();

            Set(name, health);
            OrbitalCamera.Instance.SetOrbital(true, player.transform);
        }

        /// <summary>
        /// Built fresh on each call from the current map, so every index is checked against the
        /// live list. An empty list means there is no map or no location.
        /// </summary>
        private List<Transform> LoadCameraPoints()
        {
            var mapInfo = GameLoopManager.Instance.GetCurrentMap();
            if (mapInfo != null && mapInfo.Location != null)
            {
                return mapInfo.Location.CameraPoints.ToList();
            }

            return new List<Transform>();
        }

        private void SwitchToCameraPoints()
        {
            var cameraPoints = LoadCameraPoints();
            
            if (cameraPoints.Count > 0)
            {
                _isViewingPlayers = false;
                _currentPointIndex = 0;
                SwitchToCameraPoint(0);
            }
        }

        private void SwitchToPlayers()
        {
            if (_players.Count > 0)
            {
                _isViewingPlayers = true;
                _currentPlayerIndex = 0;
                UpdatePlayerInfo(_players[0]);
            }
        }

        private void SwitchToCameraPoint(int index)
        {
            var cameraPoints = LoadCameraPoints();
            
            // Indices outside the list are ignored instead of throwing.
            if (index >= 0 && index < cameraPoints.Count)
            {
                OrbitalCamera.Instance.SetOrbital(true, cameraPoints[index]);
            }
        }
    }
}
