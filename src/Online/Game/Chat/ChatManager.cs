/*
 * Runs a local chat panel: a button toggles it, and the send button turns the input text plus the
 * player's nickname into a new message object under MessageContainer.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Online.Game.Chat
{
    public class ChatManager : MonoBehaviour
    {
        [SerializeField] GameObject chatPanel;
        [SerializeField] Button chatButton;
        [SerializeField] InputField messageInput;
        [SerializeField] Button sendButton;

        [field: SerializeField] public Transform MessageContainer { get; set; }


        [SerializeField] GameObject _messagePrefab;

        bool isChatOpen = false;

        void Start()
        {
            // If any required UI reference is missing, no listeners are added and the panel is
            // left as it is.
            if (chatButton == null || sendButton == null || messageInput == null || chatPanel == null)
            {
                Debug.LogError("ChatManager: Some UI components are not assigned!");
                return;
            }

            chatButton.onClick.AddListener(ToggleChat);
            sendButton.onClick.AddListener(SendMessage);

            // The chat starts hidden, matching isChatOpen being false.
            chatPanel.SetActive(false);
        }

        void ToggleChat()
        {
            isChatOpen = !isChatOpen;
            chatPanel.SetActive(isChatOpen);
            if (isChatOpen)
            {
                // Focuses the input field when the panel opens so typing goes straight into it.
                messageInput.Select();
                messageInput.ActivateInputField();
            }
        }

        void SendMessage()
        {
            // Empty text is ignored; after sending, the field is cleared and refocused for the
            // next message.
            if (!string.IsNullOrEmpty(messageInput.text))
            {
                RpcSendMessage(messageInput.text, General.Interface.InterfaceManager.Instance.Setting.GetNickname());
                messageInput.text = "";
                messageInput.Select();
                messageInput.ActivateInputField();
            }
        }

        /// <summary>
        /// Instantiates the message prefab under MessageContainer and sets its text as "nickname :
        /// message", for example "Ann : hi".
        /// </summary>
        public void RpcSendMessage(string message, string nickname)
        {
            if (_messagePrefab == null)
            {
                Debug.LogError("MessageSender: Message prefab is not assigned!");
                return;
            }

            GameObject messageObject = Instantiate(_messagePrefab, MessageContainer);
            var messegeChatCollector = messageObject.GetComponent<MessegeChatCollector>();

            if (messegeChatCollector != null)
            {
                messegeChatCollector.Init(nickname +  " : " + message);
            }
            else
            {
                Debug.LogError("MessageSender: MessegeChatCollector component not found on prefab!");
            }
        }
    }
}
