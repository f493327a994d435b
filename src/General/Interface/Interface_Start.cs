/*
 * Runs the start screen: on Awake it shows itself and wires the Start and Back buttons, and it
 * removes those listeners on destroy. Pressing Start raises OnConnectionStartEvent, asks the
 * ClientToMasterConnector singleton to connect, swaps the loading and start panels for the lobby,
 * and subscribes the InterfaceManager. Subscribe and Unsubscribe are guarded by IsSubscribed, so
 * repeated calls do nothing; they add SignInAsGuest to the connector's OnConnectedEvent or remove
 * it.
 */
using System;
using MasterServerToolkit.Bridges;
using MasterServerToolkit.MasterServer;
using MasterServerToolkit.Networking;
using MasterServerToolkit.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class Interface_Start : Interface_Base, ISubscribable
    {
        [SerializeField] private Buttons _buttons;
        public bool IsSubscribed { get; set; }

        public event Action OnConnectionStartEvent;

        [Serializable]
        private class Buttons
        {
            [SerializeField] private Button _buttonStart;
            [SerializeField] private Button _buttonBack;

            public Button ButtonStart => _buttonStart;
            public Button ButtonBack => _buttonBack;
        }

        private void Awake()
        {
            Enable();
            _buttons.ButtonStart.onClick.AddListener(OnButtonStartClick);
            _buttons.ButtonBack.onClick.AddListener(OnButtonBackClick);
        }

        private void OnDestroy()
        {
            _buttons.ButtonStart.onClick.RemoveListener(OnButtonStartClick);
            _buttons.ButtonBack.onClick.RemoveListener(OnButtonBackClick);
        }

        public void Subscribe()
        {
            if (IsSubscribed)
                return;

            // The flag is set even when no connector instance exists; in that case nothing is
            // hooked, and later Subscribe calls return early.
            IsSubscribed = true;

            if (SingletonBehaviour<ClientToMasterConnector>.Instance != null)
            {
                SingletonBehaviour<ClientToMasterConnector>.Instance.OnConnectedEvent.AddListener(SignInAsGuest);
            }
        }

        public void Unsubscribe()
        {
            if (!IsSubscribed)
                return;

            IsSubscribed = false;

            // Unsubscribe looks the connector up with a scene search instead of the singleton
            // accessor; if none is found, only the flag is cleared.
            var masterServerConnector = FindObjectOfType<ClientToMasterConnector>();

            if (masterServerConnector != null)
            {
                masterServerConnector.OnConnectedEvent.RemoveListener(SignInAsGuest);
            }
        }

        private void OnButtonStartClick()
        {
            OnConnectionStartEvent?.Invoke();
            // The event is raised before Connect is called, so its listeners run before the
            // connection attempt starts.
            SingletonBehaviour<ClientToMasterConnector>.Instance.Connect();
            InterfaceManager.Instance.Load.Disable();
            InterfaceManager.Instance.Lobby.Enable();
            InterfaceManager.Instance.Start.Disable();
            InterfaceManager.Instance.Subscribe();
        }

        private void OnButtonBackClick()
        {

        }

        public void SignInAsGuest()
        {
            // Sign-in is skipped when there is no AuthBehaviour instance or the client is already
            // signed in, so a repeated connected event does not sign in twice.
            if (AuthBehaviour.Instance && !Mst.Client.Auth.IsSignedIn)
            {
                AuthBehaviour.Instance.SignInAsGuest();
            }
        }
    }
}
