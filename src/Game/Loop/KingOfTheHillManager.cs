/*
 * Runs a king-of-the-hill round on a single capture point. Each team has a countdown starting at
 * _timeToWin, which drains only while that team controls the point. The first team to reach zero
 * wins the round through OnTeamWin. On the server, Update drains the timers and sends timer and
 * capture data to clients every frame. The timers are refilled when a round ends and before the
 * wait between rounds. Changes to the round counters are forwarded to clients as round-view
 * updates.
 */
using FishNet.Object;
using FishNet.Object.Synchronizing;
using General;
using General.Interface;
using MasterServerToolkit.Networking;
using UnityEngine;

namespace Game.Loop
{
    public class KingOfTheHillManager : GenericCapturePointWithRoundMode
    {
        /// <summary>
        /// Seconds Blue still needs to hold the point this round; it counts down toward 0.
        /// </summary>
        [AllowMutableSyncType] [SerializeField]
        public SyncVar<float> _timerToBlue = new SyncVar<float>(new SyncTypeSettings());

        /// <summary>
        /// Seconds the yellow side still needs; it drains while TeamType.Red controls the point.
        /// </summary>
        [AllowMutableSyncType] [SerializeField]
        public SyncVar<float> _timerToYellow = new SyncVar<float>(new SyncTypeSettings());

        /// <summary>
        /// Full hold time per team per round; the timers start at this value and are clamped to it.
        /// </summary>
        [SerializeField] private float _timeToWin;
        [SerializeField] private CapturePoint _capturePoint;

        protected override void Setup()
        {
            // Falls back to a CapturePoint found among the children when none is assigned.
            if (_capturePoint == null)
            {
                _capturePoint = GetComponentInChildren<CapturePoint>();
            }

            // Проверяем режимы 2-раундовые по умолчанию
            if (_countRound <= 0)
            {
                // A zero or negative setting becomes 2, so the first team to win two rounds ends
                // the match.
                _countRound = 2;
                Debug.Log($"KingOfTheHillManager: Установлено количество раундов по умолчанию: {_countRound}");
            }
        }

        protected override void InitializePoints()
        {
            if (_capturePoint != null)
            {
                _capturePoint.InitializePoint();
            }
        }

        public override void OnBeforeStart()
        {
            base.OnBeforeStart();

            Interface_Mode_KingOfTheHill.Instance.Enable();
            Interface_Mode_KingOfTheHill.Instance.Observer_ResetCapturePoint();
        }

        protected override void OnStartGame()
        {
            // Устанавливаем таймеры перед стартом игры
            _timerToBlue.Value = _timeToWin;
            _timerToYellow.Value = _timeToWin;

            // Важно сбросить состояние
            _gameEnded = false;

            // Делаем задержку, чтобы дождаться синхронизации таймеров
            MstTimer.WaitForSeconds(0.1f, () =>
            {
                // Ticking is allowed only after a 0.1 s delay, so UpdateWinTimers does nothing
                // during the first frames after the start.
                _canTick = true;
                Debug.Log($"Игра началась! Таймеры инициализированы: Blue={_timerToBlue.Value}, Yellow={_timerToYellow.Value}");
            });


            // Подписываемся на изменения
            _blueWinnerRound.OnChange += OnBlueWinnerRoundChange;
            // These subscriptions are undone in OnEndGame; calling OnStartGame again without
            // OnEndGame would attach the handlers twice and send each round update twice.
            _yellowWinnerRound.OnChange += OnYellowWinnerRoundChange;
        }

        protected override void OnEndGame()
        {
            base.OnEndGame();
            Interface_Mode_KingOfTheHill.Instance.Disable();
            Interface_Mode_KingOfTheHill.Instance.Observer_ResetCapturePoint();

            // Timers and counters are set to zero before the handlers are removed below, so the
            // handlers are still attached when the counters change.
            _timerToBlue.Value = 0;
            _timerToYellow.Value = 0;

            _blueWinnerRound.Value = 0;
            _yellowWinnerRound.Value = 0;

            if (_capturePoint != null)
            {
                _capturePoint.ResetPoint();
            }

            // Отписываемся от событий
            _blueWinnerRound.OnChange -= OnBlueWinnerRoundChange;
            _yellowWinnerRound.OnChange -= OnYellowWinnerRoundChange;
        }

        private void Update()
        {
            if (IsServerInitialized)
            {
                // Timers drain only outside the preparation phase and map voting, and while
                // ticking is allowed. The state is still sent to clients every server frame.
                bool shouldTick = !_gameEnded && _canTick;
                if (!GameLoop_Timer.Instance.IsPrepare.Value && !MatchViewVoteManager.Instance.MapVoteState.Value && shouldTick)
                {
                    UpdateWinTimers();
                }

                // The two team timers go in the third and fourth positions; the other fields are
                // sent as 0.
                var timerData = new TimerData(0, 0, _timerToBlue.Value, _timerToYellow.Value, 0);
                CaptureData captureData = _capturePoint.GetCaptureData();
                Observer_OnTick(timerData, captureData);
            }
        }

        /// <summary>
        /// Refills both timers so the next round starts from the full hold time.
        /// </summary>
        protected override void OnRoundEnd()
        {
            _timerToBlue.Value = _timeToWin;
            _timerToYellow.Value = _timeToWin;
        }

        private void UpdateWinTimers()
        {
            if (_capturePoint == null) return;

            if (!_gameEnded && _canTick)
            {
                TeamType currentTeam = _capturePoint.ControllingTeam.Value;
                switch (currentTeam)
                {
                    case TeamType.Blue:
                        if (_timerToBlue.Value > 0)
                        {
                            // Only the controlling team's timer drains. The clamp keeps it within
                            // 0 to _timeToWin, so 0.01 minus a 0.016 frame gives 0 rather than
                            // -0.006.
                            _timerToBlue.Value = Mathf.Clamp(_timerToBlue.Value - Time.deltaTime, 0, _timeToWin);
                        }

                        break;
                    case TeamType.Red:
                        if (_timerToYellow.Value > 0)
                        {
                            _timerToYellow.Value = Mathf.Clamp(_timerToYellow.Value - Time.deltaTime, 0, _timeToWin);
                        }

                        break;
                }

                // A team wins when its timer is at 0 while the other's is positive; for example,
                // Blue at 0 and yellow at 12.3 means Blue wins. Each branch returns right after
                // OnTeamWin.
                if (_timerToBlue.Value <= 0 && _timerToYellow.Value > 0)
                {
                    Debug.LogWarning($"Invoke OnTeamWin - Blue wins");
                    OnTeamWin(TeamType.Blue);
                    return;
                }
                else if (_timerToYellow.Value <= 0 && _timerToBlue.Value > 0)
                {
                    Debug.LogWarning($"Invoke OnTeamWin - Red wins");
                    OnTeamWin(TeamType.Red);
                    return;
                }
                else if (_timerToBlue.Value <= 0 && _timerToYellow.Value <= 0)
                {
                    // Если оба таймера достигли нуля, команда, контролирующая точку, побеждает
                    TeamType winningTeam = currentTeam == TeamType.Blue ? TeamType.Blue : TeamType.Red;
                    // When both timers are at 0, any controlling value other than Blue, including
                    // none, gives the win to Red.
                    Debug.LogWarning($"Invoke OnTeamWin - Both timers reached zero, {winningTeam} wins by control");
                    OnTeamWin(winningTeam);
                    return;
                }
            }
        }

        /// <summary>
        /// Runs only on clients and does nothing while GameLoop_Timer is absent.
        /// </summary>
        [ObserversRpc(ExcludeServer = true)]
        private void Observer_OnTick(TimerData timerData, CaptureData captureData)
        {
            if (GameLoop_Timer.Instance != null)
            {
                Interface_Mode_KingOfTheHill.Instance.UpdateInterface(captureData);
                GameLoop_Timer.Instance.UpdateGameLoopTimer(timerData);
            }
        }

        /// <summary>
        /// Called from OnTeamWin before the wait; refilling both timers means the zero checks in
        /// UpdateWinTimers no longer match on the following frame.
        /// </summary>
        protected override void OnBeforeRoundWait()
        {
            base.OnBeforeRoundWait();

            _timerToBlue.Value = _timeToWin;
            _timerToYellow.Value = _timeToWin;
        }

        /// <summary>
        /// Runs after the wait; resets the point's client display when that interface exists, then
        /// resets the capture point for the next round.
        /// </summary>
        protected override void OnAfterRoundWait()
        {
            if (Interface_Mode_KingOfTheHill.Instance != null)
            {
                Interface_Mode_KingOfTheHill.Instance.Observer_ResetCapturePoint();
            }

            _capturePoint.ResetPoint();
        }

        // Переопределяем методы родительского класса для добавления специфичной логики
        protected override void OnBlueWinnerRoundChange(int prev, int next, bool asServer)
        {
            // Only the server-side callback sends the RPC. It pairs the new value with the other
            // counter's current value.
            if (asServer)
            {
                Observer_OnRoundUpdate(next, _yellowWinnerRound.Value);
            }
        }

        protected override void OnYellowWinnerRoundChange(int prev, int next, bool asServer)
        {
            if (asServer)
            {
                Observer_OnRoundUpdate(_blueWinnerRound.Value, next);
            }
        }
    }
}
