/*
 * Runs a server-side capture point: players with an Enemy component who touch a child trigger are
 * kept in a list, and each server frame works out which single team is present. That team pushes a
 * synced progress value toward _captureTime, and progress drains when the point is empty or held
 * by its owners. When progress reaches _captureTime, control passes to the capturing team,
 * progress goes back to zero and OnPointCaptured fires. Each frame ends by sending a CaptureData
 * snapshot through OnCaptureDataChanged. Observer RPCs recolor the paw mesh and swap particle
 * effects on clients. InitializePoint must run on the server before trigger events are handled,
 * and ResetPoint unsubscribes them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FishNet.CodeGenerating;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using Game.Enemy;
using General;
using UnityEngine;

namespace Game.Loop
{
    public class CapturePoint : NetworkBehaviour
    {
        [SerializeField] private MeshRenderer _paw;
        [SerializeField] private Color _bluePawColor;
        [SerializeField] private Color _yellowPawColor;
        [SerializeField] private BlueParticles _blueParticles;
        [SerializeField] private RedParticles _redParticles;
        [SerializeField] private NeutralParticles _neutralParticles;
        [SerializeField] private TriggerEvent _triggerEvent;
        /// <summary>
        /// Progress needed to capture, and the upper clamp for progress. Progress grows by seconds
        /// × player count × multiplier, so two players at multiplier 1 fill the default 10 in 5
        /// seconds.
        /// </summary>
        [SerializeField] private float _captureTime = 10f;
        [SerializeField] private string _pointName = "Capture Point";


        /// <summary>
        /// Owning team, synced to clients. The OnChange handler is attached only between
        /// InitializePoint and ResetPoint.
        /// </summary>
        [AllowMutableSyncType]
        [SerializeField] public SyncVar<TeamType> ControllingTeam = new();

        [SerializeField] private Color _defaultPawColor = Color.white;

        /// <summary>
        /// Kept in the range 0.._captureTime by every Mathf.Clamp in UpdateCaptureLogic.
        /// </summary>
        [AllowMutableSyncType]
        [SerializeField] public SyncVar<float> _captureProgress = new();

        /// <summary>
        /// Unity-destroyed entries compare equal to null, which is why every count and the cleanup
        /// pass check for null.
        /// </summary>
        private readonly List<Game.Enemy.Enemy> _playersInTrigger = new();

        /// <summary>
        /// Progress lost per second on an empty or owner-held point. A rival team draining a
        /// neutral point uses five times this rate. At 0.2, a progress of 1 on an empty point takes
        /// 5 seconds to reach zero.
        /// </summary>
        private float _decayRate = 0.2f;

        [AllowMutableSyncType]
        [SerializeField] public SyncVar<bool> IsBlocked = new();

        /// <summary>
        /// Scales only progress gain, never decay. ResetPoint puts it back to 1.
        /// </summary>
        private float _captureSpeedMultiplier = 1f;


        /// <summary>
        /// Server-only state, unlike the SyncVars. Clients see it only through CaptureData.
        /// </summary>
        private bool _isCapturing = false;
        private TeamType _capturingTeam = TeamType.None;

        /// <summary>
        /// Counts only non-null occupants of each team. The "Yellow" count matches TeamType.Red.
        /// </summary>
        public int BluePlayersInPoint => _playersInTrigger.Count(p => p != null && p.GetTeam() == TeamType.Blue);
        public int YellowPlayersInPoint => _playersInTrigger.Count(p => p != null && p.GetTeam() == TeamType.Red);

        public event Action<CapturePoint, TeamType> OnPointCaptured;
        public event Action<CapturePoint, CaptureData> OnCaptureDataChanged;

        /// <summary>
        /// Takes the first TriggerEvent found in the children when none was assigned in the
        /// inspector.
        /// </summary>
        private void Setup()
        {
            if (_triggerEvent == null)
            {
                _triggerEvent = GetComponentInChildren<TriggerEvent>();
            }
        }

        /// <summary>
        /// Detaches the trigger handlers so the trigger cannot call into a destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            if (_triggerEvent != null)
            {
                _triggerEvent.OnTriggerEnterEvent -= OnEnter;
                _triggerEvent.OnTriggerExitEvent -= OnExit;
            }
        }

        /// <summary>
        /// ControllingTeam is cleared before OnChange is subscribed, so this reset does not pass
        /// through OnControllingTeamChanged. The list is cleared before the trigger handlers are
        /// attached.
        /// </summary>
        [Server]
        public void InitializePoint()
        {
            ControllingTeam.Value = TeamType.None;
            ControllingTeam.OnChange += OnControllingTeamChanged;
            _captureProgress.Value = 0f;
            _capturingTeam = TeamType.None;
            _isCapturing = false;
            _playersInTrigger.Clear();

            if (_triggerEvent != null)
            {
                _triggerEvent.OnTriggerEnterEvent += OnEnter;
                _triggerEvent.OnTriggerExitEvent += OnExit;
            }

            Debug.Log($"Точка захвата '{_pointName}' инициализирована");
        }

        /// <summary>
        /// Acts only on the server-side callback and when the value really changed. It forwards the
        /// new color, team and current blocked state to clients by RPC.
        /// </summary>
        private void OnControllingTeamChanged(TeamType oldValue, TeamType newValue, bool asServer)
        {
            if (!asServer)
                return;
            if (oldValue == newValue)
                return;

            Color pawColor = GetPawColor(newValue);

            Observer_ChangePawColor(pawColor, newValue, IsBlocked.Value);
        }

        /// <summary>
        /// Red maps to the yellow color. Any other value, None included, gets the default color.
        /// </summary>
        private Color GetPawColor(TeamType team)
        {
            switch (team)
            {
                case TeamType.Blue:
                    return _bluePawColor;
                case TeamType.Red:
                    return _yellowPawColor;
                default:
                    return _defaultPawColor;
            }
        }

        /// <summary>
        /// Does nothing unless the server is running. Blocking wipes progress, the capturing team
        /// and the occupant list. Occupants are added back only when the trigger next raises its
        /// enter event, because OnEnter ignores entries while the point is blocked.
        /// </summary>
        public void SetBlocked(bool blocked)
        {
            if (!IsServerInitialized) return;
            
            IsBlocked.Value = blocked;
            
            if (blocked)
            {
                _captureProgress.Value = 0f;
                _isCapturing = false;
                _capturingTeam = TeamType.None;
                _playersInTrigger.Clear();
            }

            Debug.Log($"Точка захвата '{_pointName}' {(blocked ? "заблокирована" : "разблокирована")}");
            NotifyCaptureDataChanged();

            // Passes the blocked flag so the owner's shield particles switch to block particles,
            // or back again.
            Observer_ChangePawColor(GetPawColor(ControllingTeam.Value), ControllingTeam.Value, blocked);
        }


        /// <summary>
        /// Clears control, progress, the blocked flag and the multiplier, then detaches the trigger
        /// handlers. Closing with an explicit neutral-paw RPC and a particle reset gives clients
        /// the neutral look whatever the change handler did.
        /// </summary>
        [Server]
        public void ResetPoint()
        {
            ControllingTeam.Value = TeamType.None;
            ControllingTeam.OnChange -= OnControllingTeamChanged;
            _captureProgress.Value = 0f;
            _capturingTeam = TeamType.None;
            _isCapturing = false;
            IsBlocked.Value = false;
            _captureSpeedMultiplier = 1f;
            _playersInTrigger.Clear();

            if (_triggerEvent != null)
            {
                _triggerEvent.CleanupDestroyedObjects();
                _triggerEvent.OnTriggerEnterEvent -= OnEnter;
                _triggerEvent.OnTriggerExitEvent -= OnExit;
            }

            Observer_ChangePawColor(_defaultPawColor, TeamType.None, IsBlocked.Value);
            Observer_ResetParticles();

            Debug.Log($"Точка захвата '{_pointName}' сброшена");
        }

        /// <summary>
        /// Stops every team, shield, block and neutral effect. BufferLast makes FishNet replay the
        /// last call to clients that join later, and ExcludeServer skips the server's own instance.
        /// </summary>
        [ObserversRpc(ExcludeServer = true, BufferLast = true)]
        public void Observer_ResetParticles()
        {
            _blueParticles.capture.Stop();
            _redParticles.capture.Stop();
            _blueParticles.shield.Stop();
            _redParticles.shield.Stop();
            _blueParticles.block.Stop();
            _redParticles.block.Stop();
            _neutralParticles.capture.Stop();
        }


        /// <summary>
        /// Ignored outside the server. The value is used as given, so 2 doubles gain per player per
        /// second.
        /// </summary>
        public void SetCaptureSpeedMultiplier(float multiplier)
        {
            if (!IsServerInitialized) return;

            _captureSpeedMultiplier = multiplier;
            Debug.Log($"Множитель скорости захвата для точки '{_pointName}' установлен: {multiplier}x");
        }

        /// <summary>
        /// Every instance runs Update, but only the server simulates capture. Clients follow the
        /// SyncVars and RPCs.
        /// </summary>
        private void Update()
        {
            if (IsServerInitialized)
            {
                UpdateCaptureLogic();
            }
        }

        /// <summary>
        /// Order matters: destroyed players are removed before counting, blocking stops everything,
        /// an empty or contested point returns early, and only then does the owner-specific switch
        /// change progress before the completion check.
        /// </summary>
        private void UpdateCaptureLogic()
        {
            CleanupDestroyedPlayers();

            if (_triggerEvent != null)
            {
                _triggerEvent.CleanupDestroyedObjects();
            }

            // Progress stays where SetBlocked left it, which is zero, while the point is blocked.
            // Listeners still get a snapshot each frame.
            if (IsBlocked.Value)
            {
                _isCapturing = false;
                _capturingTeam = TeamType.None;
                NotifyCaptureDataChanged();
                return;
            }

            var dominantTeam = GetDominantTeam();


            // On an empty point progress drains at _decayRate. For example, 3 at 0.2 per second
            // reaches zero in 15 seconds, and only then is the capturing team forgotten.
            if (_playersInTrigger.Count == 0)
            {
                if (_captureProgress.Value > 0f)
                {
                    _captureProgress.Value = Mathf.Clamp(_captureProgress.Value - Time.deltaTime * _decayRate, 0f,
                        _captureTime);
                    if (_captureProgress.Value <= 0f)
                    {
                        _isCapturing = false;
                        _capturingTeam = TeamType.None;
                        Debug.Log($"Прогресс захвата точки '{_pointName}' полностью убыл - нет игроков в точке");
                    }
                }

                NotifyCaptureDataChanged();
                return;
            }
            else if (dominantTeam == TeamType.None)
            {
                // Mixed teams freeze progress with no decay. So do occupants whose team is neither
                // Blue nor Red, because GetDominantTeam returns None for them as well.
                _isCapturing = false;
                Debug.Log($"Захват точки '{_pointName}' заблокирован - игроки из разных команд");
                NotifyCaptureDataChanged();
                return;
            }


            switch (ControllingTeam.Value)
            {
                // A neutral point locks in a capturing team only while progress is exactly 0. If a
                // different team stands alone, it first drains the other team's progress at 5 ×
                // _decayRate, 1 per second by default. From 4, that takes 4 seconds, and on a
                // later frame the new team takes over from zero.
                case TeamType.None:

                    if (_captureProgress.Value == 0f)
                    {
                        _capturingTeam = dominantTeam;
                    }

                    _isCapturing = true;

                    if (_capturingTeam == dominantTeam)
                    {
                        _captureProgress.Value = Mathf.Clamp(
                            _captureProgress.Value +  (Time.deltaTime * _captureSpeedMultiplier) * GetPlayersInTrigger(_capturingTeam),
                            0f, _captureTime);
                    }
                    else
                    {
                        _captureProgress.Value = Mathf.Clamp(
                            _captureProgress.Value  - (Time.deltaTime * _decayRate * 5),
                            0f, _captureTime);
                    }

                    break;

                // Here dominantTeam is Blue or Red, since None returned earlier. An attacking team
                // takes over _capturingTeam at once and keeps any existing progress. Defenders
                // standing alone drain it at _decayRate.
                case TeamType.Blue:

                    if (dominantTeam != TeamType.Blue)
                    {
                        _capturingTeam = dominantTeam;
                        _isCapturing = true;
                        _captureProgress.Value = Mathf.Clamp(
                            _captureProgress.Value + (Time.deltaTime * _captureSpeedMultiplier) *
                            GetPlayersInTrigger(_capturingTeam),
                            0f, _captureTime);
                    }
                    else
                    {
                        _captureProgress.Value = Mathf.Clamp(
                            _captureProgress.Value - Time.deltaTime * _decayRate,
                            0f, _captureTime);
                    }

                    break;

                // Mirrors the Blue case for a Red-held point.
                case TeamType.Red:
                    Debug.LogError(dominantTeam);

                    if (dominantTeam != TeamType.Red)
                    {
                        _capturingTeam = dominantTeam;
                        _isCapturing = true;
                        _captureProgress.Value =
                            Mathf.Clamp(_captureProgress.Value + (Time.deltaTime * _captureSpeedMultiplier) * GetPlayersInTrigger(_capturingTeam),
                                0f, _captureTime);
                    }
                    else
                    {
                        _captureProgress.Value =
                            Mathf.Clamp(_captureProgress.Value - Time.deltaTime * _decayRate, 0f,
                                _captureTime);
                    }

                    break;
            }


            // ControllingTeam is set before the event fires, so OnPointCaptured listeners read the
            // new owner. Progress restarts from zero under the new owner.
            if (_captureProgress.Value >= _captureTime)
            {
                ControllingTeam.Value = _capturingTeam;
                _captureProgress.Value = 0f;
                _isCapturing = false;
                _capturingTeam = TeamType.None;

                Debug.Log($"Точка '{_pointName}' захвачена командой {ControllingTeam.Value}");

                OnPointCaptured?.Invoke(this, ControllingTeam.Value);
            }

            NotifyCaptureDataChanged();
        }

        /// <summary>
        /// Walks backwards so RemoveAt never shifts an index that has not been visited yet.
        /// </summary>
        private void CleanupDestroyedPlayers()
        {
            for (int i = _playersInTrigger.Count - 1; i >= 0; i--)
            {
                if (_playersInTrigger[i] == null)
                {
                    _playersInTrigger.RemoveAt(i);
                    Debug.Log($"Удален уничтоженный игрок из списка точки '{_pointName}'");
                }
            }
        }

        /// <summary>
        /// Returns a team only when it is the sole team present. An empty list, a mix of teams, or
        /// occupants of neither team all give None.
        /// </summary>
        private TeamType GetDominantTeam()
        {
            if (_playersInTrigger.Count == 0) return TeamType.None;

            var blueCount = _playersInTrigger.Count(p => p != null && p.GetTeam() == TeamType.Blue);
            var yellowCount = _playersInTrigger.Count(p => p != null && p.GetTeam() == TeamType.Red);

            if (blueCount > 0 && yellowCount == 0) return TeamType.Blue;
            if (yellowCount > 0 && blueCount == 0) return TeamType.Red;

            return TeamType.None;
        }

        /// <summary>
        /// Per-team headcount used as the multiplier for capture gain.
        /// </summary>
        private int GetPlayersInTrigger(TeamType team)
        {
            return _playersInTrigger.Count(p => p != null && p.GetTeam() == team);
        }

        /// <summary>
        /// Handles a batch of colliders, skipping null ones and those without an Enemy component.
        /// Contains keeps a player from being added twice by a repeated enter.
        /// </summary>
        [Server]
        private void OnEnter(Collider[] other)
        {
            if (IsBlocked.Value)
            {
                return;
            }

            for (var i = 0; i < other.Length; i++)
            {
                if (other[i] != null && other[i].gameObject != null &&
                    other[i].gameObject.TryGetComponent(out Game.Enemy.Enemy p))
                {
                    if (_playersInTrigger.Contains(p) == false)
                    {
                        _playersInTrigger.Add(p);
                        Debug.Log($"Игрок команды {p.GetTeam()} вошел в точку '{_pointName}'. Всего игроков: {_playersInTrigger.Count}");
                    }
                }
            }
        }

        /// <summary>
        /// Removes only one player. The branch below just logs when the leaving team has no one
        /// left, and the actual decay happens in UpdateCaptureLogic.
        /// </summary>
        [Server]
        private void OnExit(Collider other)
        {
            if (other != null && other.gameObject != null &&
                other.gameObject.TryGetComponent(out Game.Enemy.Enemy player))
            {
                if (_playersInTrigger.Contains(player))
                {
                    _playersInTrigger.Remove(player);
                    Debug.Log($"Игрок команды {player.GetTeam()} вышел из точки '{_pointName}'. Всего игроков: {_playersInTrigger.Count}");


                    if (_playersInTrigger.Count > 0)
                    {
                        var blueCount = _playersInTrigger.Count(p => p != null && p.GetTeam() == TeamType.Blue);
                        var yellowCount = _playersInTrigger.Count(p => p != null && p.GetTeam() == TeamType.Red);


                        if (player.GetTeam() == TeamType.Blue && blueCount == 0)
                        {
                            Debug.Log($"Прогресс захвата точки '{_pointName}' полностью убыл - нет игроков команды Blue");
                        }
                        else if (player.GetTeam() == TeamType.Red && yellowCount == 0)
                        {
                            Debug.Log($"Прогресс захвата точки '{_pointName}' полностью убыл - нет игроков команды Yellow");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raised on every server frame and on SetBlocked, not only when values change, so
        /// listeners should expect repeated identical data.
        /// </summary>
        private void NotifyCaptureDataChanged()
        {
            var data = new CaptureData(
                ControllingTeam.Value,
                _captureProgress.Value,
                _captureTime,
                _captureTime,
                _isCapturing,
                _capturingTeam,
                BluePlayersInPoint,
                YellowPlayersInPoint,
                IsBlocked.Value
            );

            OnCaptureDataChanged?.Invoke(this, data);
        }

        /// <summary>
        /// Builds the same snapshot as NotifyCaptureDataChanged without raising the event, for
        /// callers that poll.
        /// </summary>
        public CaptureData GetCaptureData()
        {
            return new CaptureData(
                ControllingTeam.Value,
                _captureProgress.Value,
                _captureTime,
                _captureTime,
                _isCapturing,
                _capturingTeam,
                BluePlayersInPoint,
                YellowPlayersInPoint,
                IsBlocked.Value
            );
        }

        /// <summary>
        /// Renderer.material gives this renderer its own material copy, so the recolor affects only
        /// this paw. None leaves both team capture effects as they were and relies on the call
        /// below to play the neutral effect.
        /// </summary>
        [ObserversRpc(ExcludeServer = true, BufferLast = true)]
        private void Observer_ChangePawColor(Color color, TeamType team, bool blocked)
        {
            _paw.material.color = color;

            if (team == TeamType.Blue)
            {
                _blueParticles.capture.Play();
                _redParticles.capture.Stop();
            }
            else if (team == TeamType.Red)
            {
                _redParticles.capture.Play();
                _blueParticles.capture.Stop();
            }

            UpdateShieldAndBlockEffects(team, blocked);
        }

        /// <summary>
        /// Stops every shield, block and neutral effect first, so at most one of them plays
        /// afterwards. A team value other than Blue, Red or None leaves them all stopped.
        /// </summary>
        private void UpdateShieldAndBlockEffects(TeamType team, bool blocked)
        {
            _blueParticles.shield.Stop();
            _redParticles.shield.Stop();
            _blueParticles.block.Stop();
            _redParticles.block.Stop();

            _neutralParticles.capture.Stop();

            if (team == TeamType.Blue)
            {
                if (blocked)
                {
                    _blueParticles.block.Play();
                }
                else
                {
                    _blueParticles.shield.Play();
                }
            }
            else if (team == TeamType.Red)
            {
                if (blocked)
                {
                    _redParticles.block.Play();
                }
                else
                {
                    _redParticles.shield.Play();
                }
            }
            else if (team == TeamType.None)
            {
                _neutralParticles.capture.Play();
            }
        }
    }

    /// <summary>
    /// Serializable so each team's particle systems can be assigned in the inspector.
    /// </summary>
    [Serializable]
    public class BlueParticles
    {
        public ParticleSystem capture;
        public ParticleSystem shield;
        public ParticleSystem block;
    }

    [Serializable]
    public class RedParticles
    {
        public ParticleSystem capture;
        public ParticleSystem shield;
        public ParticleSystem block;
    }

    [Serializable]
    public class NeutralParticles
    {
        public ParticleSystem capture;
    }
}
