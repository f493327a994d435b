/*
 * Spawns and respawns the local player through FishNet, and also manages the scene-wide camera. On
 * wake it finds a NetworkManager, creates the scene camera and subscribes to client start-scene
 * loading, remote disconnects and map-type changes. Loading start scenes stores the client's
 * connection, and a map change then sends a spawn request. RequestPlayerSpawn locks out duplicate
 * requests and calls the server. The server destroys the caller's previous player and its weapons,
 * spawns a new one at a team spawn point either at once or after a delay, records player data and
 * announces the spawn to observers. When the owning client sees its own spawn, it releases the
 * lock, turns off the scene camera and restores the main game UI.
 */
using System;
using UnityEngine;
using FishNet;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Connection;
using FishNet.Managing.Object;
using MasterServerToolkit.Networking;
using UnityEngine.SceneManagement;
using Game.Loop;
using General;
using General.Interface;

namespace Online.Boot
{
    /// <summary>
    /// Controls spawning and respawning of the player object.
    /// </summary>
    public class PlayerSpawnerOnline : NetworkBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so the most recently awakened spawner replaces any earlier one.
        /// BootstrapPlayer reaches the scene camera through it.
        /// </summary>
        public static PlayerSpawnerOnline Instance;
        #region Serialized
        [SerializeField]
        private NetworkObject _playerPrefab;
        [SerializeField] private OrbitalCamera _cameraPrefab;
        [SerializeField]
        private bool _addToDefaultScene = true;
        #endregion
        #region Private.
        /// <summary>
        /// NetworkManager instance.
        /// </summary>
        private NetworkManager _networkManager;
        /// <summary>
        /// The local client's connection, stored when its start scenes finish loading. Spawn
        /// requests fail while it is null, and it is compared with the spawned object's owner to
        /// recognise this client's own player.
        /// </summary>
        private NetworkConnection _pendingConnection;
        
        public OrbitalCamera CameraScene { get; private set; }
        /// <summary>
        /// A client-side lock. It is set when a spawn is requested and cleared when this client's
        /// player spawn is observed or the spawner is destroyed.
        /// </summary>
        public bool IsRespawnProcessing { get; private set; } = false;
        /// <summary>
        /// Raised on every peer that receives the spawn notification, after the owner-specific
        /// handling.
        /// </summary>
        public event Action<NetworkObject> OnSpawned;
        #endregion

        #region Unity

        public override void Awake()
        {
            base.Awake();
            Instance = this;
            InitializeOnce();
        }

        private void OnDestroy()
        {
            // The network events were subscribed only if a manager was found, so they are
            // unsubscribed under the same condition.
            if (_networkManager != null)
            {
                _networkManager.SceneManager.OnClientLoadedStartScenes -= SceneManager_OnClientLoadedStartScenes;
                _networkManager.ServerManager.OnRemoteConnectionState -= ServerManager_OnRemoteConnectionState;
            }
            GameLoopManager.Instance.OnMapTypeChangedEvent -= OnMapTypeChangedEvent;
            
            _pendingConnection = null;
            IsRespawnProcessing = false;
        }

        public void EnableCamera()
        {
            if (CameraScene == null)
                return;
            
            CameraScene.GetComponent<Camera>().enabled = true;
            
            // Without a current map the camera keeps its last pose. With a map, its first camera
            // point must exist.
            var map = GameLoopManager.Instance.GetCurrentMap();
            if (map != null)
            {
                var pos = map.Location.CameraPoints[0].position;
                var rot = map.Location.CameraPoints[0].rotation;
                CameraScene.transform.SetPositionAndRotation(pos, rot);
            }
            if (CameraScene.TryGetComponent<AudioListener>(out var listener))
            {
                listener.enabled = true;
            }
        }
        
        public void DisableCamera()
        {
            if (CameraScene == null)
                return;
            
            CameraScene.GetComponent<Camera>().enabled = false;
            if (CameraScene.TryGetComponent<AudioListener>(out var listener))
            {
                listener.enabled = false;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Initializes this script for use.
        /// </summary>
        private void InitializeOnce()
        {
            // The NetworkManager is looked up on parent objects first, then through
            // InstanceFinder.
            _networkManager = GetComponentInParent<NetworkManager>();
            if (_networkManager == null)
                _networkManager = InstanceFinder.NetworkManager;
            if (_networkManager == null)
            {
                NetworkManagerExtensions.LogWarning($"PlayerSpawner on {gameObject.name} cannot work as NetworkManager wasn't found on this object or within parent objects.");
                // Returning here leaves CameraScene null and no events subscribed. The camera
                // methods then do nothing, and spawn requests stop at the pending-connection
                // check.
                return;
            }

            // The null check keeps a second Awake call from creating a second scene camera.
            if (CameraScene == null)
            {
                CameraScene = Instantiate(_cameraPrefab);
            }
            
            _networkManager.SceneManager.OnClientLoadedStartScenes += SceneManager_OnClientLoadedStartScenes;
            _networkManager.ServerManager.OnRemoteConnectionState += ServerManager_OnRemoteConnectionState;
            GameLoopManager.Instance.OnMapTypeChangedEvent += OnMapTypeChangedEvent;
        }

        /// <summary>
        /// Marked client-only. Each map-type change builds fresh player data from the current
        /// character selection and requests a spawn for the selected team.
        /// </summary>
        [Client]
        private void OnMapTypeChangedEvent()
        {
            var interfaces = InterfaceManager.Instance;
            if ( interfaces == null )
            {
                Debug.LogError("InterfaceManager.Instance is null in OnMapTypeChangedEvent");
                return;
            }

            if ( interfaces.Character == null )
            {
                Debug.LogError("InterfaceManager.Instance.Character is null in OnMapTypeChangedEvent");
                return;
            }

            var character = interfaces.Character;
            var info = character.GeneratePlayerData();
            var team = interfaces.Character.Info.TeamType;
            RequestPlayerSpawn(team, info);
        }

        private void ServerManager_OnRemoteConnectionState(NetworkConnection connection, FishNet.Transporting.RemoteConnectionStateArgs args)
        {
            // Only the Stopped state is handled; the disconnected player's data is removed on the
            // server, and other states are ignored.
            switch (args.ConnectionState)
            {
                case FishNet.Transporting.RemoteConnectionState.Stopped:
                    Debug.Log($"Player {connection.ClientId} disconnected");
                    GameDataManager.Instance.RemovePlayerData(connection);
                    break;
            }
        }

        /// <summary>
        /// Called after clients receives SceneConnectionState change.
        /// </summary>
        private void SceneManager_OnClientLoadedStartScenes(NetworkConnection conn, bool asServer)
        {
            // This event fires on both the server side and the client side for a connection. Only
            // the client side is used, to capture its own connection and prepare the character
            // selection and player view.
            if (asServer)
                return;

            _pendingConnection = conn;
            
            if (InterfaceManager.Instance != null && InterfaceManager.Instance.Character != null)
            {
                InterfaceManager.Instance.Character.InitBeforeChose();
            }

            if (InterfaceManager.Instance != null)
            {
                InterfaceManager.Instance.PlayerView.Subscribe();
            }
        }

        /// <summary>
        /// Spawns a player.
        /// </summary>
        [Client]
        public void RequestPlayerSpawn(TeamType teamType, GamePlayerData playerData, bool needWait = false, float spawnDelay = 0, NetworkObject enemyObject = null)
        {
            // A second request made before the current spawn is observed is dropped with a
            // warning.
            if (IsRespawnProcessing)
            {
                Debug.LogWarning("Blocking spawn");
                return;
            }
            
            if (_pendingConnection == null)
            {
                Debug.LogError("Pending connection is null");
                return;
            }
            
            // The lock is set before the server call and is released only in
            // Observers_OnPlayerSpawned for this client's player.
            IsRespawnProcessing = true;
            
            Server_RequestSpawn(teamType, playerData, needWait, spawnDelay);

            // When an enemy object is passed, the main UI gives way to the kill info panel, which
            // shows that enemy's nickname ("-1-" if it has no NicknameView) and current health.
            if (enemyObject != null)
            {
                InterfaceManager.Instance.InfoKill.Enable();
                InterfaceManager.Instance.MainGame.Disable();
                var en = enemyObject.GetComponent<global::Game.Enemy.Enemy>();
                if (en != null)
                {
                    string nick = "-1-";
                    var nicknameView = enemyObject.transform.GetComponentInChildren<NicknameView>();
                    if (nicknameView != null)
                    {
                        nick = nicknameView.Nickname.Value;
                    }
                    InterfaceManager.Instance.InfoKill.Set(nick, en.GetCurrentHealth());
                    if (CameraScene != null)
                    {
                        CameraScene.SetOrbital(true, enemyObject.transform);
                        // The camera orbits the enemy; three seconds later the kill panel is
                        // allowed to switch. Both steps run only if the scene camera exists.
                        MstTimer.WaitForSeconds(3, () =>
                        {
                            InterfaceManager.Instance.InfoKill.SetCanSwitch(true);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Sent by a client to spawn its own player; the connection is the one that sent the request.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        private void Server_RequestSpawn(TeamType teamType, GamePlayerData playerData, bool needWait, float spawnDelay, NetworkConnection caller = null)
        {
            // With RequireOwnership off, any client can call this, and FishNet fills caller with
            // the sending connection. A null caller spawns nothing.
            if (caller == null)
                return;

            Server_SpawnPlayer(caller, teamType, playerData, needWait, spawnDelay);
        }

        /// <summary>
        /// Called on server to spawn a player.
        /// </summary>
        [Server]
        private void Server_SpawnPlayer(NetworkConnection conn, TeamType teamType, GamePlayerData playerData, bool needWait = false, float spawnDelay = 0)
        {
            bool haveBeenDead = false;
            // A spawnDelay of 0 means the configured default is used; for example, 0 becomes
            // TimeDelaySpawnPlayer, while 5 stays 5 seconds.
            var delay = (spawnDelay == 0) ? GeneralFunc.Instance.Const.TimeDelaySpawnPlayer : spawnDelay;
            
            // A connection that already has a first object is respawning. Weapons under the
            // handler's parent, including inactive ones, are despawned before the body itself.
            if (conn.FirstObject != null)
            {
                haveBeenDead = true;
                
                var weaponHandler = conn.FirstObject.GetComponentInChildren<global::Game.Enemy.WeaponHandler>();
                if (weaponHandler != null)
                {
                    var parent = weaponHandler.Parent.transform;
                    
                    var weapons = parent.GetComponentsInChildren<global::Game.Weapons.Weapon>(true);
                    foreach (var weapon in weapons)
                    {
                        Despawn(weapon.gameObject, DespawnType.Destroy);
                    }
                }
                Despawn(conn.FirstObject, DespawnType.Destroy);
            }

            // Without needWait the new player spawns at once. Otherwise the death state is
            // broadcast, and the delayed spawn checks conn.IsValid so that a client that
            // disconnected meanwhile is not spawned.
            if (!needWait)
                Spawn(teamType, playerData, conn);
            else if (needWait || haveBeenDead)
            {
                GameDataManager.Instance.Observer_OnPlayerDeath(conn, true);
                MstTimer.WaitForSeconds(delay, () => { if (conn.IsValid) Spawn(teamType, playerData, conn); });
            }
        }

        [Server]
        private void Spawn(TeamType teamType, GamePlayerData playerData, NetworkConnection conn)
        {
            Vector3 pos = GameLoopManager.Instance.GetSpawnPoint(teamType);
            // Only the position depends on the team; every player starts with identity rotation.
            Quaternion rot = Quaternion.identity;

            NetworkObject nob = Instantiate(_playerPrefab, pos, rot);
            // Spawning with conn gives that client ownership, which is what BootstrapPlayer's
            // IsOwner checks rely on.
            Spawn(nob, conn);
            
            if (_addToDefaultScene)
            {
                _networkManager.SceneManager.AddOwnerToDefaultScene(nob);
            }

            // Recording the new object as the connection's first object lets the next
            // Server_SpawnPlayer call find and despawn it.
            conn.SetFirstObject(nob);

            // The first spawn creates the record with the team. Later spawns leave an existing
            // record as it is, except for writing a changed character index.
            if (playerData != null)
            {
                var data = GameDataManager.Instance.GetPlayerData(conn);
                if (data == null)
                {
                    GameDataManager.Instance.AddPlayerData(conn, playerData, teamType);
                }
                else
                {
                    if ( data.IndexCharacter != playerData.IndexCharacter )
                    {
                        GameDataManager.Instance.ChangeIndexCharacter(conn, playerData.IndexCharacter);
                    }
                }
            }
            else
            {
                Debug.LogWarning($"[DATA] playerData is null");
            }
            
            Observers_OnPlayerSpawned(nob, conn, false);
        }
        #endregion

        /// <summary>
        /// RunLocally also runs this on the server. Each receiver updates the death state of conn,
        /// using false for a fresh spawn.
        /// </summary>
        [ObserversRpc(RunLocally = true)]
        private void Observers_OnPlayerSpawned(NetworkObject spawnedPlayer, NetworkConnection conn, bool isDead)
        {
            GameDataManager.Instance.OnPlayerDeath(conn, isDead);
            
            if (spawnedPlayer == null)
            {
                Debug.LogError("Spawned player is null");
                return;
            }

            // Only the client whose stored connection owns the new object releases the lock and
            // swaps back from the kill view to the game UI.
            if (spawnedPlayer.Owner == _pendingConnection)
            {
                IsRespawnProcessing = false;
                DisableCamera();
                CameraScene.SetOrbital(false, null);
                InterfaceManager.Instance.InfoKill.Disable();
                InterfaceManager.Instance.MainGame.Enable();
            }
            
            OnSpawned?.Invoke(spawnedPlayer);
        }
    }
}
