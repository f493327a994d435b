/*
 * Quit panel that starts disabled and can turn the cursor off. Quit disconnects the room client,
 * calls Disable on the lobby and main-game interfaces, and calls Enable on the start interface.
 */
using MasterServerToolkit.Bridges.FishNetworking;
using MasterServerToolkit.MasterServer;

namespace General.Interface
{
    public class Interface_Quit : Interface_Base
    {
        private void Awake()
        {
            Disable();
        }
        public void OffCursor()
        {
            CursorHandler.Disable();
        }
        public void Quit()
        {
            RoomClient<RoomClientManager>.Disconnect();
            InterfaceManager.Instance.Lobby.Disable();
            InterfaceManager.Instance.Start.Enable();
            InterfaceManager.Instance.MainGame.Disable();
        }
    }
}
