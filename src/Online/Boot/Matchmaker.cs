/*
 * Keeps a single scene-level object that starts online sessions and returns players to the boot
 * scene. Awake makes the first instance the static Instance and destroys any later copy.
 * TryConnectOnline builds a GameArg from a room name or the fixed lobby name and runs a coroutine
 * that shows the loading screen. QuitOnline loads the boot scene asynchronously and then raises
 * OnGameStateChangedEvent with false, as OnShutdown also does before loading the boot scene,
 * unless the lobby interface is switching region.
 */
using FishNet;
using FishNet.Managing;
using FishNet.Managing.Timing;
using FishNet.Object;
using FishNet.Transporting;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using General.Interface;

namespace Online.Boot
{
    public class Matchmaker : MonoBehaviour
    {
        /// <summary>
        /// Set by Awake to the first instance; later instances destroy their own GameObject and
        /// leave it unchanged.
        /// </summary>
        public static Matchmaker Instance { get; private set; }
        /// <summary>
        /// Raised with false when the player leaves a game, from QuitOnline after the boot scene
        /// loads and from OnShutdown.
        /// </summary>
        public event Action<bool> OnGameStateChangedEvent;
        public event Action OnConnectToLobbyEvent;

        [SerializeField] private string _sceneBoot;
        [SerializeField] private GameObject _spawnerOfflinePrefab;
        [SerializeField] private string _sceneOfflineGame;
        [SerializeField] private InterfaceManager _interfaceManager;

        /// <summary>
        /// Session name used whenever a GameArg is built for the lobby, in place of the room name.
        /// </summary>
        const string _lobbyName = "Main";

        /// <summary>
        /// Last room name set by SetNameRoom or the named TryConnectOnline overload.
        /// </summary>
        private string _roomCode = "";
        private int _countPlayerMax = 16;
        private bool _isInLobby = false;

        /// <summary>
        /// Loads the named scene without blocking and calls OnLoadSuccess once loading finishes; an
        /// empty name only logs an error and the callback never runs.
        /// </summary>
        private IEnumerator TryLoadSceneOfflineAsync(string nameScene, Action OnLoadSuccess)
        {
            if (!string.IsNullOrEmpty(nameScene))
            {
                var asyncLoad = SceneManager.LoadSceneAsync(nameScene);
                while (!asyncLoad.isDone)
                {
                    // Unity's async load progress stops at 0.9 until activation, so it is rescaled
                    // to 0..1; for example 0.45 / 0.9 = 0.5 is logged as 50%.
                    float progress = Mathf.Clamp01(asyncLoad.progress / 0.9f);
                    Debug.Log("Loading progress: " + (progress * 100) + "%");
                    yield return null;
                }
                OnLoadSuccess?.Invoke();
            }
            else
            {
                Debug.LogError("SceneAsset is not assigned.");
            }
        }

        private IEnumerator ConnectSessionRoutine(GameArg gameArg, Action onConnect = null)
        {
            // Shows the loading screen before anything else in the connect step.
            _interfaceManager.Load.Enable();

            yield return null;
        }

        /// <summary>
        /// Connection settings for one session; always open and visible.
        /// </summary>
        readonly struct GameArg
        {
            public readonly string SessionName;
            public readonly bool IsOpen;
            public readonly bool IsVisible;

            public GameArg(string nameRoom , bool isLobby)
            {
                // For the lobby the room name is ignored: GameArg("abc", true) gets "Main",
                // GameArg("abc", false) gets "abc".
                SessionName = isLobby ? _lobbyName : nameRoom;
                IsOpen = true;
                IsVisible = true;
            }
        }

        private void Awake()
        {
            if (Instance != null)
            {
                Destroy(gameObject);
            }
            else
            {
                Instance = this;
            }
        }

        private void Start()
        {
        }

        /// <summary>
        /// Uses the generated room code, which GetRoomCodeOrGenerate always returns as "test", and
        /// passes a callback with that name to the connect routine.
        /// </summary>
        public void TryConnectOnline(bool isLobby)
        {
            string nameRoom = GetRoomCodeOrGenerate();
            var gameArg = new GameArg(nameRoom , isLobby);
            StartCoroutine(ConnectSessionRoutine(gameArg, () =>
            {
                ShowInviteButton(nameRoom);
            }));
        }

        /// <summary>
        /// Unlike the other overload, also stores the given name as the current room code.
        /// </summary>
        public void TryConnectOnline(bool isLobby, string name)
        {
            _roomCode = name;
            var gameArg = new GameArg(name , isLobby);
            StartCoroutine(ConnectSessionRoutine(gameArg, () =>
            {
                ShowInviteButton(name);
            }));
        }

        private static void ShowInviteButton(string roomName, string roomPassword = "")
        {
        }

        private string GetRoomCodeOrGenerate()
        {
            return "test";
        }

        private void HandleStartGameResult(GameArg arg, Action onConnect = null)
        {
                // Hides the loading screen that ConnectSessionRoutine shows.
                _interfaceManager.Load.Disable();
        }

        public void QuitOnline()
        {
            StartCoroutine(TryLoadSceneOfflineAsync(_sceneBoot , () =>
            {
                Debug.Log("Back to main scene");
                OnGameStateChangedEvent?.Invoke(false);
            }));
        }

        public void TryConnectToLobby(bool isLobby, string region, Action onConnect = null)
        {
            Debug.Log("Попытка подключения к лобби");
        }

        private void TryConnnectInstance(string region, string nameRoom)
        {
            Debug.Log("Попытка подключения к лобби");
        }

        private IEnumerator JoinLobbyCoroutine(string region, Action onConnect = null)
        {
            Debug.Log($"Начинаем подключение к лобби в регионе {region}");
            yield return null;
        }

        private object BuildCustomAppSetting(string region, string customAppID = null, string appVersion = "1.0.0")
        {
          return null;
        }

        public void OnSessionListUpdated()
        {
        }

        public void OnShutdown()
        {
            OnGameStateChangedEvent?.Invoke(false);
            // While the lobby is switching region the boot scene is not reloaded, so the switch
            // can go on in the current scene.
            if (!_interfaceManager.Lobby.IsSwitchRegion)
            {
                SceneManager.LoadScene(_sceneBoot);
            }
        }

        private void LogShutdown()
        {
        }

        public void SetNameRoom(string name)
        {
            _roomCode = name;
        }

        public void OnPlayerJoined() { }
        public void OnPlayerLeft() { }
        public void OnConnectedToServer() { }
        public void OnConnectFailed() { }
        public void OnConnectRequest() { }
        public void OnCustomAuthenticationResponse() { }
        public void OnDisconnectedFromServer() { }
        public void OnHostMigration() { }
        public void OnInput() { }
        public void OnInputMissing() { }
        public void OnObjectEnterAOI() { }
        public void OnObjectExitAOI() { }
        public void OnReliableDataProgress() { }
        public void OnReliableDataReceived() { }
        public void OnSceneLoadDone() { }
        public void OnSceneLoadStart() { }
        public void OnUserSimulationMessage() { }
    }
}
