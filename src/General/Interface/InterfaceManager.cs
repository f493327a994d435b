/*
 * Acts as the scene-wide hub that holds serialized references to every UI screen and switches
 * between them in response to lobby, master-server and matchmaking events. The static Instance is
 * set in Awake and otherwise found lazily in the scene. Subscribe wires the lobby and start
 * screens directly, but waits for the matchmaking and connector singletons before attaching to
 * them. Unsubscribe detaches from whichever of those instances it can still find. A started room
 * leads, after a delay, to a matchmaker search whose first result is joined; every failure path
 * shows the Faild screen.
 */
using System;
using DG.Tweening;
using FishNet.Transporting;
using Game.Enemy;
using Game.Loop;
using General.Interface;
using Online.Boot;
using Online.Proto;
using General.Managers;
using MasterServerToolkit.Bridges;
using MasterServerToolkit.MasterServer;
using MasterServerToolkit.Networking;
using Online.Tips;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace General.Interface
{
    public class InterfaceManager : MonoBehaviour, ISubscribable
    {
        private static InterfaceManager _instance;

        /// <summary>
        /// Falls back to a scene search only while nothing has been cached, so the first access
        /// before Awake still returns the manager if it exists in the scene.
        /// </summary>
        public static InterfaceManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<InterfaceManager>();
                }


                return _instance;
            }
            private set => _instance = value;
        }

        [field: SerializeField] public InterfaceLobbyBrowser Lobby { get; set; }
        [field: SerializeField] public Interface_Load Load { get; set; }
        [field: SerializeField] public Interface_ChoseCharacter Character { get; set; }

        [field: SerializeField] public Interface_MainGame MainGame { get; set; }

        [field: SerializeField] public Interface_ScopeOverlay ScopeOverlay { get; set; }

        [field: SerializeField] public Interface_Start Start { get; set; }

        [field: SerializeField] public Interface_Setting Setting { get; set; }
        [field: SerializeField] public Interface_CreateMatch CreateMatch { get; set; }

        [field: SerializeField] public Interface_Faild Faild { get; set; }

        [field: SerializeField] public Interface_ChoseTeam ChoseTeam { get; set; }

        [field: SerializeField] public Interface_PlayerList PlayerList { get; set; }

        [field: SerializeField] public PlayerViewManager PlayerView { get; set; }

        [field: SerializeField] public Interface_PlayerHover PlayerHover { get; set; }

        [field: SerializeField] public Interface_InfoKill InfoKill { get; set; }

        [field: SerializeField] public Interface_MobileInput MobileInput { get; set; }
        [field: SerializeField] public Interface_Quit Quit { get; set; }
        [field: SerializeField] public Interface_PlayerRank PlayerRank { get; set; }
        [field: SerializeField] public MatchTypeInfos MatchTypes { get; set; }
        [field: SerializeField] public MatchMapInfos MatchMaps { get; set; }

        public event Action OnClientSceneLoadedEvent;


        /// <summary>
        /// Assigning Instance here means later getter calls skip FindObjectOfType; CreateMatch is
        /// initialized before OnEnable subscribes anything.
        /// </summary>
        private void Awake()
        {
            Instance = this;

            CreateMatch.Init();
        }


        /// <summary>
        /// Hands the same enemy to both screens: Character listens for its death event, and
        /// MainGame also receives the weapon handler.
        /// </summary>
        public void Init(IEnemy enemy, WeaponHandler weaponHandler)
        {
            Character.Init(enemy);
            MainGame.Init(enemy, weaponHandler);
        }

        private void OnEnable()
        {
            CursorHandler.Enable();
            Subscribe();
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void OnDisable()
        {
            Unsubscribe();
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        public bool IsSubscribed { get; set; }

        /// <summary>
        /// Guarded by IsSubscribed, so the calls from the failure handlers below add nothing while
        /// the manager is still subscribed; listeners are re-added only after an Unsubscribe has
        /// run.
        /// </summary>
        public void Subscribe()
        {
            if (IsSubscribed) return;
            IsSubscribed = true;

            Lobby.OnNeedStartLoadEvent += OnStartConnect;
            Start.OnConnectionStartEvent += OnStartConnect;


            // WaitUntil passes false to the callback if the singleton has not appeared within the
            // timeout of 4; in that case these matchmaking listeners are never attached for this
            // subscription.
            MstTimer.WaitUntil(() => MatchmakingBehaviour.Instance != null,
                (bool isSuccessful) =>
                {
                    if (!isSuccessful) return;
                    MatchmakingBehaviour.Instance.OnRoomStartedEvent.AddListener(OnRoomStarted);
                    MatchmakingBehaviour.Instance.OnRoomStartFailedEvent.AddListener(OnRoomStartFailed);
                    MatchmakingBehaviour.Instance.OnAccessDeniedEvent.AddListener(OnAccessDenied);
                }, 4f);
            // Same wait for the master-server connector; if it times out, connection success and
            // failure will not reach this manager.
            MstTimer.WaitUntil(() => MasterServerToolkit.Utils.SingletonBehaviour<ClientToMasterConnector>.Instance != null,
                (bool isSuccessful) =>
                {
                    if (!isSuccessful) return;
                    MasterServerToolkit.Utils.SingletonBehaviour<ClientToMasterConnector>.Instance.OnConnectedEvent.AddListener(
                        OnConnectedToMaster);
                    MasterServerToolkit.Utils.SingletonBehaviour<ClientToMasterConnector>.Instance.OnFailedConnectEvent.AddListener(
                        OnFailedConnect);
                }, 4f);

            Start.Subscribe();
        }

        /// <summary>
        /// Each singleton's cached Instance is checked first, then a scene search, so listeners can
        /// still be removed if the singleton reference is gone but the object remains.
        /// </summary>
        public void Unsubscribe()
        {
            if (!IsSubscribed) return;
            IsSubscribed = false;

            Lobby.OnNeedStartLoadEvent -= OnStartConnect;
            Start.OnConnectionStartEvent -= OnStartConnect;

            MatchmakingBehaviour mm = null;
            if (MatchmakingBehaviour.Instance != null)
            {
                mm = MatchmakingBehaviour.Instance;
            }
            else
            {
                mm = FindObjectOfType<MatchmakingBehaviour>();
            }


            if (mm != null)
            {
                mm.OnRoomStartedEvent.RemoveListener(OnRoomStarted);
                mm.OnRoomStartFailedEvent.RemoveListener(OnRoomStartFailed);
                mm.OnAccessDeniedEvent.RemoveListener(OnAccessDenied);
            }

            ClientToMasterConnector connector = null;
            if (MasterServerToolkit.Utils.SingletonBehaviour<ClientToMasterConnector>.Instance != null)
            {
                connector = MasterServerToolkit.Utils.SingletonBehaviour<ClientToMasterConnector>.Instance;
            }
            else
            {
                connector = FindObjectOfType<ClientToMasterConnector>();
            }

            if (connector != null)
            {
                connector.OnConnectedEvent.RemoveListener(OnConnectedToMaster);
                connector.OnFailedConnectEvent.RemoveListener(OnFailedConnect);
            }


            // Unlike Subscribe, this also unsubscribes the player view, player list and start
            // screen.
            PlayerView.Unsubscribe();
            PlayerList.Unsubscribe();
            Start.Unsubscribe();
        }

        /// <summary>
        /// Reacts only to the scene named "Client": listeners such as the character screen reset
        /// themselves, and the player view and list stop listening.
        /// </summary>
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.name == "Client")
            {
                OnClientSceneLoadedEvent?.Invoke();
                PlayerView.Unsubscribe();
                PlayerList.Unsubscribe();
            }
        }

        /// <summary>
        /// A successful master-server connection replaces the loading and start screens with the
        /// lobby browser.
        /// </summary>
        private void OnConnectedToMaster()
        {
            Load.Disable();
            Lobby.Enable();
            Start.Disable();
        }

        private void OnFailedConnect()
        {
            Subscribe();
            Faild.Enable();
        }

        private void OnAccessDenied()
        {
            Subscribe();
            Faild.Enable();
        }

        private void OnRoomStartFailed()
        {
            Subscribe();
            Faild.Enable();
        }

        /// <summary>
        /// The filter is built from the match the player just configured, e.g. a name, a max-player
        /// count and the map and match-type enums as strings; it is captured now and used after the
        /// 2.5-second wait.
        /// </summary>
        private void OnRoomStarted()
        {
            Lobby.Enable();
            CreateMatch.Disable();
            MstProperties roomProperties = new MstProperties();
            roomProperties.Add(Mst.Args.Names.RoomName, CreateMatch.MatchInfo.Name);
            roomProperties.Add(Mst.Args.Names.RoomMaxConnections, CreateMatch.MatchInfo.MaxPlayers);
            roomProperties.Add(Mst.Args.Names.MapName, CreateMatch.MatchInfo.Map.Type.ToString());
            roomProperties.Add(Mst.Args.Names.MatchType, CreateMatch.MatchInfo.Type.Type.ToString());
            MstTimer.WaitForSeconds(2.5f, () =>
            {
                Load.Disable();
                Mst.Client.Matchmaker.FindGames(roomProperties, (_games) =>
                {
                    // Only the first matching game is used; an empty result is logged and the
                    // loading screen stays hidden with no retry.
                    if (_games.Count > 0)
                    {
                        Debug.Log("Start match: " + _games[0].Name);

                        // Listeners are detached before StartMatch, so matchmaking and connection
                        // events raised while joining no longer reach this manager.
                        Unsubscribe();
                        MatchmakingBehaviour.Instance.StartMatch(_games[0]);
                    }
                    else
                    {
                        Debug.Log("No games found");
                    }
                });
            });
        }

        private void OnStartConnect()
        {
            Load.Enable();
        }

        /// <summary>
        /// Called from the character screen once a room is joined; team selection is shown only
        /// when a GameLoopManager exists, otherwise the error is logged and no selection screen
        /// opens.
        /// </summary>
        public void OnJoinRoom()
        {
            Load.Disable();
            Lobby.Disable();
            if (GameLoopManager.Instance != null)
            {
                ChoseTeam.Enable();
                Character.Disable();
            }
            else
            {
                Debug.LogError("GameLoopManager.Instance is null");
            }
        }
    }
}
