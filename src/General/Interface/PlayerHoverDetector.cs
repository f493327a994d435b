/*
 * Works only on the owning client: each frame it casts a ray from the centre of the main camera's
 * screen, and when it hits a teammate's Enemy, it shows that player's nickname and health on the
 * hover panel. Hits on the local player's own collider are skipped. The panel and the camera are
 * looked up again in Update while either is missing. The hovered player is cleared when the ray
 * hits nothing, a collider without an Enemy, or an Enemy on the other team, and also on disable.
 */
using UnityEngine;
using FishNet.Object;
using General.Interface;
using Game.Enemy;
using FishNet;

namespace General.Interface
{
    // Обнаруживает игроков под прицелом
    public class PlayerHoverDetector : NetworkBehaviour
    {
        [SerializeField] private Enemy _enemy;
        [SerializeField] private float _maxDistance = 50f;
        /// <summary>
        /// A mask of -1 includes every layer.
        /// </summary>
        [SerializeField] private LayerMask _playerLayerMask = -1;
        
        private Enemy _currentHoveredPlayer;
        private Interface_PlayerHover _playerHoverInterface;
        private Collider _myCollider;
        private Camera _mainCamera;
        /// <summary>
        /// The buffer holds at most two hits per cast; RaycastNonAlloc leaves out any further hits
        /// and does not sort the results by distance.
        /// </summary>
        private RaycastHit[] _hits = new RaycastHit[2];

        public override void OnStartClient()
        {
            enabled = IsOwner;
            if (IsOwner)
            {
                if (_myCollider == null)
                    _myCollider = transform.root.GetComponent<Collider>();
                if (_mainCamera == null)
                    _mainCamera = Camera.main;
            }
            else
            {
                enabled = false;
            }
        }

        private void Start()
        {
            _playerHoverInterface = InterfaceManager.Instance?.PlayerHover;
        }

        private void Update()
        {
            // The panel and the camera may become available after this object starts, so they are
            // retried every frame; the frame that finds the camera skips the check.
            if(_playerHoverInterface == null) _playerHoverInterface = InterfaceManager.Instance?.PlayerHover;
            if (_mainCamera == null)
            {
                _mainCamera = Camera.main;
                return;
            }
            if (_playerHoverInterface == null) return;
            

            CheckPlayerHover();
        }

        private void CheckPlayerHover()
        {
            // On a 1920x1080 screen the ray point is (960, 540); integer division truncates odd
            // sizes.
            Ray ray = _mainCamera.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2, 0));
            
            int hitCount = Physics.RaycastNonAlloc(ray, _hits, _maxDistance, _playerLayerMask);
            
            if (hitCount > 0)
            {
                for (int i = 0; i < hitCount; i++)
                {
                    if (_hits[i].collider == _myCollider) continue;
                    
                    Enemy enemy = _hits[i].collider.GetComponentInParent<Enemy>();
                    
                    // Info is shown only for an Enemy that differs from the one already shown and
                    // from this player's own Enemy, and that is on the same team. Hitting the
                    // current player again does nothing, so the health shown is the value at the
                    // moment the hover started.
                    if (enemy != null && enemy != _currentHoveredPlayer && enemy != _enemy && enemy.GetTeam() == _enemy.GetTeam())
                    {
                        _currentHoveredPlayer = enemy;
                        ShowPlayerInfo(enemy);
                    }
                    else if (enemy == null || enemy.GetTeam() != _enemy.GetTeam())
                    {
                        HidePlayerInfo();
                        _currentHoveredPlayer = null;
                    }

                    // The loop stops once the current player is found, so a later hit in the
                    // buffer cannot hide the panel.
                    if (enemy != null && enemy == _currentHoveredPlayer) break;
                }
                
                // Clearing the buffer drops the collider references from this frame.
                System.Array.Clear(_hits, 0, _hits.Length);
            }
            else
            {
                // With no hits, the panel is hidden and the current target is forgotten.
                HidePlayerInfo();
                if (_currentHoveredPlayer != null)
                {
                    
                    HidePlayerInfo();
                    _currentHoveredPlayer = null;
                }
            }
        }

        private void ShowPlayerInfo(Enemy enemy)
        {
            if (_playerHoverInterface == null)
            {
       
                return;
            }

            string playerNickname = GetPlayerNickname(enemy);
            int currentHealth = enemy.GetCurrentHealth();
            int maxHealth = enemy.GetMaxHealth();
            
            _playerHoverInterface.ShowPlayerInfo(playerNickname, currentHealth, maxHealth);
        }

        private void HidePlayerInfo()
        {
            if (_playerHoverInterface == null)
            {
                return;
            }
            

            _playerHoverInterface.HidePlayerInfo();
        }

        private string GetPlayerNickname(Enemy enemy)
        {
            var nicknameView = enemy.GetComponentInChildren<NicknameView>();
            
            if (nicknameView != null)
            {
                // The nickname comes from a NicknameView below the Enemy; without one, the fixed
                // fallback "Игрок" is returned.
                return nicknameView.Nickname.Value;
            }

            return "Игрок";
        }

        private void OnDisable()
        {
            if (_currentHoveredPlayer != null)
            {
                HidePlayerInfo();
                _currentHoveredPlayer = null;
            }
        }
    }
} 
