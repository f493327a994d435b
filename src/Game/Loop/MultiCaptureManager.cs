/*
 * Runs a capture mode whose points form a chain: blue points, then the center, then yellow points.
 * InitializePoints builds the chain, gives each point its starting team and blocked state, and
 * subscribes to its capture event. OnPointCaptured then opens the next point in the capturing
 * team's direction and blocks the one behind it. On the server it also extends the win timer and
 * ends the round when one team holds every point. Each server frame, Update sends clients a
 * snapshot of all points and the remaining time, and raises each team's score to the number of
 * points it holds. If the timer finishes while neither team holds every point, the round is a
 * draw; OnRoundEnd and OnEndGame reset and unsubscribe the points and leave the chain empty until
 * InitializePoints runs again.
 */
using DG.Tweening;
using FishNet.CodeGenerating;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using General;
using General.Interface;
using MasterServerToolkit.Networking;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace Game.Loop
{
    public sealed class MultiCaptureManager : GenericCapturePointWithRoundMode
    {
        /// <summary>
        /// Blue and yellow arrays must be the same length, or InitializePoints logs an error and
        /// builds no chain.
        /// </summary>
        [SerializeField] private CapturePoint[] _blueTeamPoints;
        [SerializeField] private CapturePoint[] _yellowTeamPoints;
        [SerializeField] private CapturePoint _centerPoint;
        /// <summary>
        /// Seconds added to the remaining win time for each capture handled on the server.
        /// </summary>
        [SerializeField] private float _timeToAddWhenPointCaptured = 10f;
        /// <summary>
        /// Reused buffer: CreateCapturePointInfos appends to it and UpdateInterface empties it
        /// after each send.
        /// </summary>
        private List<CapturePointInfo> _capturePointInfos = new();
        /// <summary>
        /// Chain order is what matters: a point's index decides its starting team and which
        /// neighbours a capture opens or blocks.
        /// </summary>
        private List<CapturePoint> _capturePoints = new();

        /// <summary>
        /// Networked count of points held by Blue; UpdateScores only ever raises it, and round
        /// start, round end and game end set it back to zero.
        /// </summary>
        [field: SerializeField, AllowMutableSyncType] public SyncVar<int> _blueScore = new();
        [field: SerializeField, AllowMutableSyncType] public SyncVar<int> _yellowScore = new();

        // Команда, последней захватившая каждую точку
        private Dictionary<CapturePoint, TeamType> _lastControllingTeams = new Dictionary<CapturePoint, TeamType>();

        #region MODE SETUP
        /// <summary>
        /// Fills the chain from child components only when it is empty; InitializePoints clears it
        /// and rebuilds it from the serialized arrays.
        /// </summary>
        protected override void Setup()
        {            
            if (_capturePoints.Count == 0)
            {
                _capturePoints.AddRange(GetComponentsInChildren<CapturePoint>());
            }
        }

        /// <summary>
        /// Инициализирует состояние точек захвата для многопоинтового режима
        /// </summary>
        protected override void InitializePoints()
        {
            // Сначала очищаем список, чтобы избежать дублирования
            _capturePoints.Clear();
            
            // Если точки уже добавлены, выходим
            if (_capturePoints.Count > 0)
            {
                return;
            }
            
            if (_blueTeamPoints.Length != _yellowTeamPoints.Length)
            {
                Debug.LogError("Количество точек для синей и желтой команды не совпадает!");
                return;
            }

            // Объединяем все точки в один список в правильном порядке
            for (int i = 0; i < _blueTeamPoints.Length; i++)
            {
                _capturePoints.Add(_blueTeamPoints[i]);
            }
            // With N points per side, the center lands at index N, between the two halves.
            _capturePoints.Add(_centerPoint);
            for (int i = 0; i < _yellowTeamPoints.Length; i++)
            {
                _capturePoints.Add(_yellowTeamPoints[i]);
            }

            // Equal halves make the total 2N+1, for example 5 when each side has 2 points.
            int totalPoints = _capturePoints.Count;
            
            // With equal halves this triggers only when both arrays are empty and the chain holds
            // just the center.
            if (totalPoints < 3)
            {
                Debug.LogError("Недостаточно точек захвата! Минимум 3 точки.");
                return;
            }

            // Определяем стартовые точки для каждой команды
            int blueStartIndex = 0;
            int yellowStartIndex = totalPoints - 1;
            // For 5 points this gives 5 / 2 = 2, the center's index; indices 0–1 start Blue and
            // indices 3–4 start Red.
            int neutralStartIndex = totalPoints / 2;

            // Инициализируем каждую точку
            for (int i = 0; i < totalPoints; i++)
            {
                CapturePoint point = _capturePoints[i];
                // A null entry gets no initialization, no subscription and no starting state.
                if (point == null)
                    continue;

                // Инициализируем точку
                point.InitializePoint();

                // Регистрируем событие захвата
                point.OnPointCaptured += OnPointCaptured;
                
                // Инициализируем состояние точки как нейтральное
                _lastControllingTeams[point] = TeamType.None;

                // Устанавливаем начальные состояния точек
                if (i >= blueStartIndex && i < neutralStartIndex)
                {
                    // Синие точки - заблокированы, захватываются командой Red
                    point.ControllingTeam.Value = TeamType.Blue;
                    // Points on Blue's side start held by Blue and blocked.
                    point.SetBlocked(true);
                    point.SetCaptureSpeedMultiplier(1f);
                    Debug.Log($"Точка {point.name} (индекс {i}) - база синей команды, заблокирована");

                    // The point at the far blue end (index 0) gets a 1.5 multiplier, replacing the
                    // 1 set just above.
                    if(i == blueStartIndex)
                    {
                        point.SetCaptureSpeedMultiplier(1.5f);
                    }
                }
                else if (i <= yellowStartIndex && i > neutralStartIndex)
                {
                    // Желтые точки - заблокированы, захватываются командой Blue
                    point.ControllingTeam.Value = TeamType.Red;
                    // The yellow side is stored as TeamType.Red throughout this class, and
                    // UpdateScores counts Red for the yellow score.
                    point.SetBlocked(true);
                    point.SetCaptureSpeedMultiplier(1f);
                    Debug.Log($"Точка {point.name} (индекс {i}) - база желтой команды, заблокирована");

                    // The last index, at the far yellow end, also gets 1.5.
                    if(i == yellowStartIndex)
                    {
                        point.SetCaptureSpeedMultiplier(1.5f);
                    }
                }
                else if (i == neutralStartIndex)
                {
                    // Нейтральная точка - доступна для захвата
                    point.ControllingTeam.Value = TeamType.None;
                    // Only the center starts unblocked, so the first capture of a round must
                    // happen there.
                    point.SetBlocked(false);
                    point.SetCaptureSpeedMultiplier(1f);
                    Debug.Log($"Точка {point.name} (индекс {i}) - центральная, свободна для захвата");
                }
                else
                {
                    // Остальные точки - заблокированы
                    point.ControllingTeam.Value = TeamType.None;
                    point.SetBlocked(true);
                    point.SetCaptureSpeedMultiplier(1f);
                    Debug.Log($"Точка {point.name} (индекс {i}) - заблокирована");
                }
            }
        }
        #endregion

        #region GAME LOOP
        public override void OnBeforeStart()
        {
            // The base start logic runs before the mode's UI is switched on.
            base.OnBeforeStart();
            
            // Включаем интерфейс для мультипоинтового режима
            Interface_Mode_CaptureThePoint.Instance.Enable();
        }
        /// <summary>
        /// Запускает основной игровой режим, сбрасывает счет, таймер, интерфейс и помечает игру как начатую
        /// </summary>
        protected override void OnStartGame()
        {
            _blueScore.Value = 0;
            _yellowScore.Value = 0;
            // Clears the end flag so Update can resume scoring and ticking the timer once _canTick
            // is set.
            _gameEnded = false;
            
            // Сбрасываем состояния точек захвата
            _lastControllingTeams.Clear();
                                
            // Запускаем таймер
            _timerToWin.StartTimer(_timeToEnd);

            // _canTick turns on 0.1 seconds later; until then Update neither scores nor advances
            // the timer.
            MstTimer.WaitForSeconds(0.1f, () => 
            { 
                _canTick = true;
                Debug.Log("Многопоинтовый режим начался! Побеждает команда, захватившая все точки.");
            });
            // Отслеживаем победы
            _blueWinnerRound.OnChange += OnBlueWinnerRoundChange;
            _yellowWinnerRound.OnChange += OnYellowWinnerRoundChange;           
            
            _timerToWin.OnChange += OnTimerToWinChange; 
        }
        /// <summary>
        /// Завершает раунд, сбрасывает таймер, очки и отписывает события
        /// </summary>
        protected override void OnRoundEnd()
        {
            // Сбрасываем интерфейс точек захвата
            if (Interface_Mode_CaptureThePoint.Instance != null)
            {
                Interface_Mode_CaptureThePoint.Instance.Observer_ResetCapturePoint();
            }

            _timerToWin.StopTimer(false);            
            _blueScore.Value = 0;
            _yellowScore.Value = 0;           
            _gameEnded = false;
            // Stops Update from scoring and advancing the timer until the next start.
            _canTick = false;

            // Points are reset and unsubscribed before the chain is cleared, because once the list
            // is empty they can no longer be reached here.
            foreach (var point in _capturePoints)
            {
                if (point != null)
                {
                    point.ResetPoint();
                    point.OnPointCaptured -= OnPointCaptured;
                }
            }

            _capturePoints.Clear();

            _blueWinnerRound.OnChange -= OnBlueWinnerRoundChange;
            _yellowWinnerRound.OnChange -= OnYellowWinnerRoundChange;
            _timerToWin.OnChange -= OnTimerToWinChange;
        }
        /// <summary>
        /// Полностью завершает игру, сбрасывает раунды и вызывает базовую реализацию
        /// </summary>
        protected override void OnEndGame()
        {
            // The base end logic runs before this mode tears down its own state.
            base.OnEndGame();
            
            // Сбрасываем интерфейс точек захвата
            if (Interface_Mode_CaptureThePoint.Instance != null)
            {
                Interface_Mode_CaptureThePoint.Instance.Observer_ResetCapturePoint();
                Interface_Mode_CaptureThePoint.Instance.Disable();
            }

            _timerToWin.StopTimer(false);
            _blueScore.Value = 0;
            _yellowScore.Value = 0;
            
            // Сбрасываем раунды полностью при завершении игры
            _blueWinnerRound.Value = 0;
            _yellowWinnerRound.Value = 0;

            foreach (var point in _capturePoints)
            {
                if (point != null)
                {
                    point.ResetPoint();
                    point.OnPointCaptured -= OnPointCaptured;
                }
            }
            
            // The round widget is reset only where a client is running.
            if (IsClientInitialized)
            {
                InterfaceManager.Instance.PlayerView.Round.Reset();
            }

            _capturePoints.Clear();
            
            _blueWinnerRound.OnChange -= OnBlueWinnerRoundChange;
            _yellowWinnerRound.OnChange -= OnYellowWinnerRoundChange;
            
            _capturePointInfos.Clear();
            
            _timerToWin.OnChange -= OnTimerToWinChange;
        }
        #endregion
        /// <summary>
        /// All work here is server-side; clients receive state through Observer_UpdateInterface.
        /// </summary>
        private void Update()
        {
            // Обновляем интерфейс только на сервере и только для клиентов
            if (IsServerInitialized)
            {
                UpdateInterface();
                
                bool canUpdateScores = !_gameEnded && _canTick;
                // Preparation and map voting pause only scoring; the timer below checks
                // canUpdateScores alone.
                if (!GameLoop_Timer.Instance.IsPrepare.Value && !MatchViewVoteManager.Instance.MapVoteState.Value && canUpdateScores)
                {
                    UpdateScores();
                }
                
                // Обновляем таймер победы
                if (canUpdateScores)
                {
                    // The synced timer is advanced by hand each frame, so it stops whenever
                    // canUpdateScores is false.
                    _timerToWin.Update();
                }
            }
        }
        
        /// <summary>
        /// Counts the points each team holds and raises its score only when the count is higher.
        /// For example, if Blue holds 3 points with a score of 2, the score becomes 3; if Blue then
        /// loses one, the count is 2 and the score stays 3.
        /// </summary>
        private void UpdateScores()
        {
            int blueCount = _capturePoints.Count(p => p != null && p.ControllingTeam.Value == TeamType.Blue);
            int yellowCount = _capturePoints.Count(p => p != null && p.ControllingTeam.Value == TeamType.Red);

            if (blueCount > _blueScore.Value)
            {
                _blueScore.Value = blueCount;
                Debug.Log($"Команда Blue получила очко! Текущий счет: Blue {_blueScore.Value} - Yellow {_yellowScore.Value}");
            }
            if (yellowCount > _yellowScore.Value)
            {
                _yellowScore.Value = yellowCount;
                Debug.Log($"Команда Yellow получила очко! Текущий счет: Blue {_blueScore.Value} - Yellow {_yellowScore.Value}");
            }
        }

        private void UpdateInterface()
        {
            // Rebuilds the snapshot every server frame.
            _capturePointInfos = CreateCapturePointInfos();
            // Only the remaining win time is passed into TimerData; the other fields are zero.
            var timerData = new TimerData(0, 0, 0, 0, _timerToWin.Remaining);
            Observer_UpdateInterface(_capturePointInfos, timerData);
            // Clearing after the send keeps CreateCapturePointInfos from appending to the previous
            // frame's entries.
            _capturePointInfos.Clear();
        }
        /// <summary>
        /// Runs on clients only, not on the server side of a host.
        /// </summary>
        [ObserversRpc(ExcludeServer = true)]
        private void Observer_UpdateInterface(List<CapturePointInfo> capturePointInfos, TimerData timerData)
        {
            if (Interface_Mode_CaptureThePoint.Instance != null)
            {
                Interface_Mode_CaptureThePoint.Instance.UpdateCapturePointsUIFromInfo(capturePointInfos);

                if (GameLoop_Timer.Instance != null)
                {
                    GameLoop_Timer.Instance.UpdateGameLoopTimer(timerData);
                }
            }
            else
            {
                Debug.LogWarning($"Interface_Mode_CaptureThePoint.Instance == null на клиенте!");
            }
        }

        /// <summary>
        /// Appends one entry per non-null point to _capturePointInfos and returns that same list.
        /// It relies on the list being empty on entry, and if the chain contains nulls, list
        /// positions no longer match chain indices.
        /// </summary>
        private List<CapturePointInfo> CreateCapturePointInfos()
        {
            foreach (var point in _capturePoints)
                {
                    if (point != null)
                    {
                        var data = point.GetCaptureData();
                        var info = new CapturePointInfo
                        {
                            controllingTeam = data.ControllingTeam,
                            capturingTeam = data.CapturingTeam,
                            captureProgress = data.CaptureProgress,
                            maxTimeToCapture = data.MaxTimeToCapture,
                            isCapturing = data.IsCapturing,
                            bluePlayersInPoint = data.PlayersInTriggerBlue,
                            yellowPlayersInPoint = data.PlayersInTriggerYellow,
                            isBlocked = data.IsBlocked
                        };

                        _capturePointInfos.Add(info);
                    }
                }

            return _capturePointInfos;
        }

        /// <summary>
        /// Blue moves toward higher indices and any other team toward lower ones. With 5 points,
        /// Blue capturing index 2 unblocks index 3, while Red capturing index 2 unblocks index 1.
        /// </summary>
        private void UnlockNextPoint(CapturePoint capturedPoint, TeamType capturingTeam)
        {
            // Направление смещения по цепочке для захватившей команды
            int direction = capturingTeam == TeamType.Blue ? 1 : -1;
            
            for (int i = 0; i < _capturePoints.Count; i++)
            {
                var point = _capturePoints[i];
                if (capturedPoint == point)
                {
                    int nextIndex = i + direction;
                    // A capture at a chain end has no next point, so nothing is unblocked.
                    if (nextIndex < 0 || nextIndex >= _capturePoints.Count)
                        continue;

                    _capturePoints[nextIndex].SetBlocked(false);
                }
            }
        }

        /// <summary>
        /// Blocks the point behind the captured one, relative to the capturing team's direction.
        /// With 5 points, Blue capturing index 2 blocks index 1, and Red capturing index 2 blocks
        /// index 3.
        /// </summary>
        private void BlockPreviousPoint(CapturePoint capturedPoint, TeamType capturingTeam)
        {
            // Направление смещения по цепочке для захватившей команды
            int direction = capturingTeam == TeamType.Blue ? 1 : -1;
            
            for (int i = 0; i < _capturePoints.Count; i++)
            {
                var point = _capturePoints[i];
                if (capturedPoint == point)
                {
                    int previousIndex = i - direction;
                    if (previousIndex < 0 || previousIndex >= _capturePoints.Count)
                        continue;

                    _capturePoints[previousIndex].SetBlocked(true);
                }
            }
        }

        /// <summary>
        /// Chain bookkeeping runs wherever this handler is subscribed; timer extension and the win
        /// check run only on the server.
        /// </summary>
        private void OnPointCaptured(CapturePoint point, TeamType team)
        {
            Debug.Log($"[MultiCaptureManager] Точка '{point.name}' захвачена командой {team} в многопоинтовом режиме");
            
            // Обновляем состояние точки
            _lastControllingTeams[point] = team;

            // Разблокируем следующую точку в цепочке для захватившей команды
            UnlockNextPoint(point, team);
            // Unblocking comes before blocking, but the two affect opposite neighbours, so the
            // order does not change the result.
            BlockPreviousPoint(point, team);

            if (!IsServerInitialized) return; // Проверяем, что мы на сервере

            // Удлинняем таймер при захвате точки
            float currentTime = _timerToWin.Remaining;
            // Restarts the timer from remaining time plus the bonus, so 42 seconds left with a
            // bonus of 10 becomes 52.
            _timerToWin.StartTimer(currentTime + _timeToAddWhenPointCaptured);

            // Проверяем победу после захвата
            if (CheckWin(team))
            {
                // The win is decided immediately, without waiting for the timer.
                OnTeamWin(team);
            }
            else
            {
                Debug.LogWarning("CheckWin false");
            }
        }

        /// <summary>
        /// Проверяет, захватила ли данная команда все точки
        /// </summary>
        private bool CheckWin(TeamType team)
        {
            // True only when every point in the chain is held by the given team.
            return _capturePoints.All(cp => cp.ControllingTeam.Value == team);
        }
        /// <summary>
        /// Обрабатывает ничью, если таймер раунда истек, но не было победителя
        /// </summary>
        private void OnDraw()
        {
            // Once the game has ended, a late timer finish cannot declare a draw as well.
            if (_gameEnded) return;
            
            Debug.Log("[MultiCaptureManager] Ничья! Время истекло, но ни одна команда не захватила все точки.");
            // TeamType.None tells OnTeamWin that no team won.
            OnTeamWin(TeamType.None);
        }
        /// <summary>
        /// Обработчик изменения счета синей команды в раундах
        /// </summary>
        protected override void OnBlueWinnerRoundChange(int prev, int next, bool asServer)
        {
            if (asServer)
            {
                // Only the server forwards round counts, sending both teams' values with the new
                // one in place.
                Observer_OnRoundUpdate(next, _yellowWinnerRound.Value);
            }
        }
        /// <summary>
        /// Обработчик изменения счета желтой команды в раундах
        /// </summary>
        protected override void OnYellowWinnerRoundChange(int prev, int next, bool asServer)
        {
            if (asServer)
            {
                Observer_OnRoundUpdate(_blueWinnerRound.Value, next);
            }
        }

        /// <summary>
        /// Выполняет действия перед ожиданием конца раунда, останавливает таймер
        /// </summary>
        protected override void OnBeforeRoundWait()
        {
            // Holds the win timer still during the wait between rounds.
            _timerToWin.StopTimer(false);
        }
        /// <summary>
        /// Выполняет действия после ожидания конца раунда, сбрасывает счет и состояния точек
        /// </summary>
        protected override void OnAfterRoundWait()
        {
            // Сбрасываем интерфейс точек захвата
            if (Interface_Mode_CaptureThePoint.Instance != null)
            {
                Interface_Mode_CaptureThePoint.Instance.Observer_ResetCapturePoint();
            }

            // Unlike OnRoundEnd, this keeps the chain and its subscriptions and only resets scores
            // and point states.
            _blueScore.Value = 0;
            _yellowScore.Value = 0;
            
            // Сбрасываем состояния точек
            foreach (var point in _capturePoints)
            {
                if (point != null)
                {
                    point.ResetPoint();
                }
            }
        }
        /// <summary>
        /// Обработчик изменения таймера до победы
        /// </summary>
        private void OnTimerToWinChange(SyncTimerOperation operation, float prev, float next, bool asServer)
        {
            // Only the server decides the outcome of a finished timer.
            if (!asServer)
                return;

            switch (operation)
            {
                // Таймер истёк
                case SyncTimerOperation.Finished:

                    // A team holding every point has already won in OnPointCaptured, so this path
                    // only handles the draw.
                    if (_timerToWin.Remaining <= 0 && !_gameEnded)
                    {
                        bool blueWins = CheckWin(TeamType.Blue);
                        bool redWins = CheckWin(TeamType.Red);
                        
                        if (!blueWins && !redWins)
                        {
                            OnDraw();
                        }
                    }

                    break;
            }
        }
    }
}
