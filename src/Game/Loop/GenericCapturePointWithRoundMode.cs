/*
 * Adds round scoring to the capture-point mode. On the server, OnTeamWin adds a win to the winning
 * team's synced counter and checks whether either counter has reached _countRound. It then shows
 * the round view and waits _timeWaitBtwRound seconds. After that it either ends the game or tells
 * clients the round is over and starts the next round through GameLoopManager. Subclasses hook
 * into this sequence through OnBeforeRoundWait, OnAfterRoundWait and the two round-change
 * callbacks.
 */
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Serializing;
using FishNet.Transporting;
using General;
using General.Interface;
using MasterServerToolkit.Networking;
using Online.Boot;
using UnityEngine;

namespace Game.Loop
{
    public class GenericCapturePointWithRoundMode : GenericCapturePointMode
    {
        /// <summary>
        /// Delay in seconds between showing a round result and either ending the game or starting
        /// the next round.
        /// </summary>
        [SerializeField]
        private float _timeWaitBtwRound = 10f;

        /// <summary>
        /// Rounds won by Blue, synced from the server; OnTeamWin increments it by one per round
        /// won.
        /// </summary>
        [AllowMutableSyncType] [SerializeField]
        public SyncVar<int> _blueWinnerRound = new SyncVar<int>(new SyncTypeSettings());

        /// <summary>
        /// Rounds won by the yellow side; OnTeamWin increments it when TeamType.Red wins.
        /// </summary>
        [AllowMutableSyncType] [SerializeField]
        public SyncVar<int> _yellowWinnerRound = new SyncVar<int>(new SyncTypeSettings());

        /// <summary>
        /// Round wins needed to take the match, compared with &gt;=; with 2, a team that already
        /// has 1 and wins again reaches 2 and ends the game.
        /// </summary>
        [SerializeField] protected int _countRound;

        public readonly SyncTimer _timerToWin = new SyncTimer();

        public override void OnBeforeStart()
        {
            base.OnBeforeStart();

            // The round widget is shown only where a client is running, including a host.
            if (IsClientInitialized)
            {
                InterfaceManager.Instance.PlayerView.Round.Enable();
            }
        }

        [Server]
        protected void OnTeamWin(TeamType team)
        {
            // Local copies are raised in step with the SyncVars, so the view and the delayed
            // callback work with fixed numbers. A team other than Blue or Red changes neither
            // count but still goes through the view and the wait.
            int countBlueRound = _blueWinnerRound.Value;
            int countYellowRound = _yellowWinnerRound.Value;

            switch (team)
            {
                case TeamType.Blue:
                    countBlueRound++;
                    _blueWinnerRound.Value++;
                    break;
                case TeamType.Red:
                    countYellowRound++;
                    _yellowWinnerRound.Value++;
                    break;
            }

            // Проверяем, достиг ли кто-то победы
            _gameEnded = _blueWinnerRound.Value >= _countRound || _yellowWinnerRound.Value >= _countRound;

            // _gameEnded is already set at this point, so the delayed callback below chooses
            // between ending the game and starting the next round from it.
            Interface_RoundView.Instance.Show(countBlueRound, countYellowRound, team);

            Debug.LogWarning($"Раунд завершен! Победила команда {team}. Подготовка к следующему раунду.");

            // Runs at once, before the wait, so subclasses can reset state while the result is on
            // screen.
            OnBeforeRoundWait();

            // The outcome step runs only after both the timer and the view's hide callback have
            // fired.
            MstTimer.WaitForSeconds(_timeWaitBtwRound, () =>
            {
                Interface_RoundView.Instance.Hide(() =>
                {
                    if (_gameEnded)
                    {
                        Debug.LogWarning($"Игра завершена! Победила команда {team}. Начинается голосование за карту.");

                        GameLoop_Timer.Instance.EndGame();
                    }
                    else
                    {
                        // Order: clients respawn first, then the subclass resets, then
                        // GameLoopManager handles the round end.
                        Observer_OnRoundEnd(countBlueRound, countYellowRound);
                        OnAfterRoundWait();
                        GameLoopManager.Instance.OnRoundEnd();
                    }
                });
            });
        }

        protected virtual void OnBeforeRoundWait()
        {
        }

        protected virtual void OnAfterRoundWait()
        {
        }

        /// <summary>
        /// BufferLast makes clients that join later receive the latest score.
        /// </summary>
        [ObserversRpc(ExcludeServer = true, BufferLast = true)]
        protected void Observer_OnRoundUpdate(int blueWinnerRound, int yellowWinnerRound)
        {
            InterfaceManager.Instance.PlayerView.Round.UpdateRoundView(blueWinnerRound, yellowWinnerRound);
        }

        /// <summary>
        /// Clients recompute game-over with their own _countRound and skip the respawn if either
        /// count reaches it; otherwise they request a spawn for the local character's team.
        /// </summary>
        [ObserversRpc(ExcludeServer = true)]
        protected void Observer_OnRoundEnd(int blueWinnerRound, int yellowWinnerRound)
        {
            var ui = InterfaceManager.Instance;

            // Проверяем, не закончилась ли игра
            bool isGameOver = blueWinnerRound >= _countRound || yellowWinnerRound >= _countRound;

            if (ui != null)
            {
                if (isGameOver)
                    return;

                PlayerSpawnerOnline.Instance.RequestPlayerSpawn(ui.Character.Info.TeamType, ui.Character.GeneratePlayerData());
            }
            else
                Debug.LogWarning($"InterfaceManager.Instance == null на клиенте!");
        }

        /// <summary>
        /// No-op hooks; KingOfTheHillManager overrides them and subscribes them to the round
        /// SyncVars.
        /// </summary>
        protected virtual void OnBlueWinnerRoundChange(int prev, int next, bool asServer)
        {
        }

        protected virtual void OnYellowWinnerRoundChange(int prev, int next, bool asServer)
        {
        }
    }
}
