/*
 * Opens and closes the map-vote panel over the network. The server's Show displays the panel
 * locally and on all observers, where Handle_ShowVoteMap builds the buttons through
 * MatchViewVoteCollector, frees the cursor and hides other UI. The synced MapVoteState flag turns
 * true shortly afterward, and only then is voting allowed. Hide clears the flag and tells
 * observers to close the panel, which despawns the buttons and locks the cursor again.
 */
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using MasterServerToolkit.Networking;
using Network;
using Game.Loop;
using UnityEngine;
using UnityEngine.UI;
using Cursor = UnityEngine.Cursor;

namespace General.Interface
{
    public class MatchViewVoteManager : NetworkBehaviour
    {
        public static MatchViewVoteManager Instance;
        
        /// <summary>
        /// Read by MatchViewVoteCollector before it accepts clicks or timer ticks; it also lets a
        /// client that joins later see that a vote is open.
        /// </summary>
        [AllowMutableSyncType]
        public SyncVar<bool> MapVoteState = new(false);

        [SerializeField] private Canvas _canvas;
        /// <summary>
        /// True once this instance has shown the panel, so OnStartClient does not open it a second
        /// time.
        /// </summary>
        private bool _localVote;
        
        /// <summary>
        /// A client that joins during a vote gets the true flag through sync but may have missed
        /// the RPC, so it opens the panel itself.
        /// </summary>
        public override void OnStartClient()
        {
            if (!_localVote && MapVoteState.Value)
            {
                Handle_ShowVoteMap(MapVoteState.Value);
                
                if (InterfaceManager.Instance != null)
                {
                    InterfaceManager.Instance.ChoseTeam.Disable();
                }
            }
        }

        public override void Awake()
        {
            base.Awake();
            Instance = this;
            _canvas.enabled = false; // Start hide
        }

        #region Server

        [Server]
        public void Show()
        {
            Observer_ShowVoteMap(true);
            Handle_ShowVoteMap(true);
            
            // The flag is raised 0.2 seconds later, so clicks and timer ticks are ignored until
            // then.
            MstTimer.WaitForSeconds(0.2f, () =>
            {
                MapVoteState.Value = true;
            });
        }
        
        [Server]
        public void Hide()
        {
            MapVoteState.Value = false;
            
            Observer_ShowVoteMap(false);
        }

        #endregion
        
        [ObserversRpc]
        private void Observer_ShowVoteMap(bool enable) => Handle_ShowVoteMap(enable);
        
        private void Handle_ShowVoteMap(bool enable)
        {
            var gameLoopManager = GameLoopManager.Instance;
            
            _canvas.enabled = enable;
            _localVote = enable;
            
            if (enable)
            {
                MatchViewVoteCollector.Instance.Spawn(gameLoopManager.GetMatchType(), gameLoopManager.GetMapList());
                
                if (IsClientInitialized)
                {
                    Cursor.visible = true; Cursor.lockState = CursorLockMode.None;

                    if (InterfaceManager.Instance != null)
                    {
                        InterfaceManager.Instance.ChoseTeam.Disable();
                        InterfaceManager.Instance.Character.Disable();
                    }
                    else
                    {
                        Debug.LogError("InterfaceManager.Instance is null");
                    }
                }
            }
            else
            {
                // Closing destroys the buttons and locks and hides the cursor for gameplay again.
                MatchViewVoteCollector.Instance.Despawn();
                Cursor.visible = false; Cursor.lockState = CursorLockMode.Locked;
            }
        }
    }
}
