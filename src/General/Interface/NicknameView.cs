using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    /// <summary>
    /// The player's nickname over its head: the owner sends the Settings' nickname once at Init, every copy
    /// shows the synced value on its canvas (turned to the camera by CanvasLookAtMain).
    /// </summary>
    public class NicknameView : NetworkBehaviour
    {
        [SerializeField] private Text _text;

        public readonly SyncVar<string> Nickname = new SyncVar<string>();

        public override void OnStartClient()
        {
            Nickname.OnChange += OnNicknameChanged;
            _text.text = Nickname.Value;
        }

        private void OnDestroy()
        {
            Nickname.OnChange -= OnNicknameChanged;
        }

        public void Init()
        {
            Server_SetNickname(InterfaceManager.Instance.Setting.GetNickname());
        }

        [ServerRpc]
        private void Server_SetNickname(string nickname)
        {
            Nickname.Value = nickname;
        }

        private void OnNicknameChanged(string prev, string next, bool asServer)
        {
            _text.text = next;
        }
    }
}
