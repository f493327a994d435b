/*
 * Server-driven match phase clock built on FishNet sync types. One synced timer runs the prepare
 * countdown: when the server sees it start, it closes doors and readies the mode. When it ends, it
 * clears IsPrepare, starts the mode's game and fires observer RPCs that raise client events. A
 * second synced timer runs map voting, and Update publishes both countdowns each frame. Relay
 * methods forward capture-mode stats to clients by RPC, and a static Instance points at the most
 * recently awakened copy.
 */
using FishNet;
using FishNet.CodeGenerating;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using General;
using UnityEngine;

namespace Game.Loop
{
    public class GameLoop_Timer : NetworkBehaviour, IGameLoopTimer
    {
        /// <summary>
        /// Prepare countdown; its Start and End operations drive phase changes in OnTimerChange.
        /// </summary>
        public readonly SyncTimer _timer = new();
        /// <summary>
        /// Starts true so the first run of _timer counts as the prepare phase; cleared when that
        /// run ends or when voting begins.
        /// </summary>
        [AllowMutableSyncType]
        public readonly SyncVar<bool> IsPrepare = new(true);

        public readonly SyncTimer VoteTimer = new();

        /// <summary>
        /// Set in Awake and nulled in OnDestroy, so destroying any copy clears it even if another
        /// one awoke later.
        /// </summary>
        public static GameLoop_Timer Instance;

        public event System.Action OnPrepareStartEvent;
        public event System.Action OnPrepareEndEvent;

        public event System.Action OnMainStartEvent;
        public event System.Action OnMainEndEvent;

        public event System.Action<TimerData> OnTimerChangeEvent;

        public event System.Action OnWarmapStartEvent;
        public event System.Action OnWarmapEndEvent;

        public event System.Action<float> OnVoteTimerChangeEvent;
        public event System.Action OnVoteStartEvent;
        public event System.Action OnVoteEndEvent;

        public event System.Action<CaptureData> OnKingOfTheHillStatsChangeEvent;
        public event System.Action<TimerData> OnMultiCaptureStatsChangeEvent;

        public override void Awake()
        {
            base.Awake();
            _timer.OnChange += OnTimerChange;
            VoteTimer.OnChange += OnVoteTimerChange;
            Instance = this;
        }

        private void OnDestroy()
        {
            _timer.OnChange -= OnTimerChange;
            VoteTimer.OnChange -= OnVoteTimerChange;
            Instance = null;
        }

        /// <summary>
        /// Only the server's copy of the callback acts, so doors, mode calls and RPCs happen once
        /// rather than on every client.
        /// </summary>
        private void OnTimerChange(SyncTimerOperation op, float prev, float next, bool asServer)
        {
            if (!asServer)
                return;


            if (op == SyncTimerOperation.Start)
            {
                if (IsPrepare.Value)
                {
                    Debug.Log("Game prepare start");
                    GameLoopManager.Instance.CloseDoor();
                    GameLoopManager.Instance.GetCurrentMap().Location.ModesManager.OnBeforeStart();
                    Observer_InvokePrepareStart();
                }
            }

            // IsPrepare is cleared before the mode starts, so a later End of _timer skips this
            // branch. Clients still get MainStart when no map is found.
            if (op == SyncTimerOperation.End)
            {
                var currentMap = GameLoopManager.Instance.GetCurrentMap();
                if (IsPrepare.Value)
                {
                    Debug.Log("Game prepare end");
                    Observer_InvokePrepareEnd();
                    IsPrepare.Value = false;


                    if (currentMap != null)
                    {
                        currentMap.Location.ModesManager.StartGame();
                        Debug.Log("Game main start");
                    }

                    Observer_InvokeMainStart();
                }
            }
        }

        /// <summary>
        /// Voting is shown even when no current map was found and the mode could not be ended.
        /// </summary>
        public void EndGame()
        {
            Debug.Log("Игра завершена!");
            var currentMap = GameLoopManager.Instance.GetCurrentMap();
            if (currentMap != null)
            {
                currentMap.Location.ModesManager.EndGame();
            }
            else
            {
                Debug.LogError("map not found");
            }

            GameLoopManager.Instance.ShowVoteMap();
        }

        public void EndRound()
        {
            Debug.Log( "Раунд завершен!");
            var currentMap = GameLoopManager.Instance.GetCurrentMap();
            if (currentMap != null)
            {
                currentMap.Location.ModesManager.EndRound();
            }
            else
            {
                Debug.LogError("map not found");
            }
        }

        /// <summary>
        /// Both timers are advanced here each frame so Remaining keeps counting down locally.
        /// During prepare, clients publish the remaining time with all other TimerData fields zero.
        /// Vote time is raised on every copy every frame, as 0 when no vote runs.
        /// </summary>
        private void Update()
        {
            _timer.Update();
            VoteTimer.Update();

            if (IsClientInitialized)
            {
                if (IsPrepare.Value)
                {
                    var timerData = new TimerData(_timer.Remaining, 0, 0, 0, 0);
                    OnTimerChangeEvent?.Invoke(timerData);
                }
            }

            OnVoteTimerChangeEvent?.Invoke(VoteTimer.Remaining);
        }

        /// <summary>
        /// Only the server forwards the vote end, through an RPC that skips the server itself.
        /// </summary>
        private void OnVoteTimerChange(SyncTimerOperation op, float prev, float next, bool asServer)
        {
            if (!asServer)
                return;

            if (op == SyncTimerOperation.End)
            {
                Observer_OnTimerVoteEnd();
            }
        }

        /// <summary>
        /// Works only once the server has started. A call made while a run still has time left is
        /// ignored with a warning.
        /// </summary>
        public void StartTimer(float time)
        {
            if (_timer.Remaining > 0)
            {
                Debug.LogWarning("Timer is already running");
                return;
            }

            if (IsServerStarted)
            {
                _timer.StartTimer(time, true);
            }
            else
            {
                Debug.LogError("GameLoop_Timer is not started");
            }
        }

        /// <summary>
        /// IsPrepare is set before the timer starts, so the Start operation reaches the prepare
        /// branch of OnTimerChange and closes the doors.
        /// </summary>
        [Server]
        public void OnMapSwitch(float timePrepare)
        {
            IsPrepare.Value = true;
            _timer.StartTimer(timePrepare, false);
        }

        /// <summary>
        /// IsPrepare is cleared before _timer stops, so an End produced by stopping cannot run the
        /// prepare-end logic. An empty TimerData is then raised locally to reset displays.
        /// </summary>
        [Server]
        public void StartVoteTimer(float time)
        {
            IsPrepare.Value = false;
            _timer.StopTimer(true);

            var timerData = new TimerData();
            OnTimerChangeEvent?.Invoke(timerData);

            // A vote already counting down is neither restarted nor announced again.
            if (VoteTimer.Remaining > 0)
            {
                Debug.LogWarning("VoteTimer is already running");
                return;
            }

            VoteTimer.StartTimer(time, true);
            Observer_OnTimerVoteStart();
        }

        /// <summary>
        /// Only clients raise this; the same event also carries prepare time from Update.
        /// </summary>
        public void UpdateGameLoopTimer(TimerData timerData)
        {
            if (IsClientInitialized)
            {
                OnTimerChangeEvent?.Invoke(timerData);
            }
        }

        /// <summary>
        /// The observer RPCs below use ExcludeServer, so the server, including a host, does not
        /// raise these events itself.
        /// </summary>
        public void UpdateKingOfTheHillStats(CaptureData data)
        {
            Observer_UpdateKingOfTheHillStats(data);
        }

        public void UpdateMultiCaptureStats(TimerData timerData)
        {
            Observer_UpdateMultiCaptureStats(timerData);
        }

        [ObserversRpc(ExcludeServer = true)]
        void Observer_UpdateKingOfTheHillStats(CaptureData data)
        {
            OnKingOfTheHillStatsChangeEvent?.Invoke(data);
        }

        [ObserversRpc(ExcludeServer = true)]
        void Observer_UpdateMultiCaptureStats(TimerData timerData)
        {
            OnMultiCaptureStatsChangeEvent?.Invoke(timerData);
        }

        [ObserversRpc(ExcludeServer = true)]
        void Observer_OnTimerVoteStart()
        {
            OnVoteStartEvent?.Invoke();
        }

        [ObserversRpc(ExcludeServer = true)]
        void Observer_OnTimerVoteEnd()
        {
            OnVoteEndEvent?.Invoke();
        }

        [ObserversRpc(ExcludeServer = true)]
        void Observer_InvokePrepareStart()
        {
            OnPrepareStartEvent?.Invoke();
        }

        [ObserversRpc(ExcludeServer = true)]
        public void Observer_InvokePrepareEnd()
        {
            OnPrepareEndEvent?.Invoke();
        }

        [ObserversRpc(ExcludeServer = true)]
        public void Observer_InvokeMainStart()
        {
            OnMainStartEvent?.Invoke();
        }

        [ObserversRpc(ExcludeServer = true)]
        public void Observer_InvokeMainEnd()
        {
            OnMainEndEvent?.Invoke();
        }
    }
}
