/*
 * Shows the in-match HUD for the local player: a roster of player views split into the local team
 * and everyone else, a countdown for the current phase, king-of-the-hill capture stats and round
 * pips. After Subscribe, events from the game loop timer drive UpdateTimer and
 * UpdateKingOfTheHillStats. Network callbacks call the spawn, despawn, index and team-change
 * methods to keep the two roster lists in step with the prefab instances parented under each
 * side's container. A player's side is judged against the team of the local character read from
 * InterfaceManager. Unsubscribe detaches the handlers and destroys every roster view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FishNet.Object.Synchronizing;
using Game;
using Game.Enemy;
using Game.Loop;
using UnityEngine;
using UnityEngine.UI;
using YG;

namespace General.Interface
{
    public class PlayerViewManager : MonoBehaviour
    {
        [SerializeField] private RoundView _roundView;
        [SerializeField] private Transform _parentSetMyTeam;
        [SerializeField] private Transform _parentSetEnemyTeam;
        /// <summary>
        /// Plain serializable helper rather than a component, so Unity never calls its OnEnable;
        /// the manager's own OnEnable forwards the call.
        /// </summary>
        [SerializeField] private Timers _timers;
        [SerializeField] private GameObject _prefab;
        [SerializeField] private Interface_KingOfTheHill _interfaceKingOfTheHill;
        
        [SerializeField] private Image _imageLeft;
        [SerializeField] private Image _imageRight;
        
        /// <summary>
        /// Views whose team equals the local character's team, mirrored by the children of
        /// _parentSetMyTeam.
        /// </summary>
        private List<PlayerViewCollector> _playerMyTeam = new();
        /// <summary>
        /// Views for every other player, including any whose team is None.
        /// </summary>
        private List<PlayerViewCollector> _playerEnemyTeam = new();
        
        public RoundView Round => _roundView;
        
        /// <summary>
        /// Left image takes the local team's colour and right the opponent's; TeamType.None leaves
        /// both images as they are.
        /// </summary>
        public void SetTeam(TeamType team)
        {
            if (team == TeamType.Blue)
            {
                _imageLeft.color = GeneralFunc.Instance.Const.ColorBlueTeam;
                _imageRight.color = GeneralFunc.Instance.Const.ColorRedTeam;
            }
            else if (team == TeamType.Red)
            {
                _imageLeft.color = GeneralFunc.Instance.Const.ColorRedTeam;
                _imageRight.color = GeneralFunc.Instance.Const.ColorBlueTeam;
            }
        }

        /// <summary>
        /// Hides every timer group each time the HUD is enabled, so nothing is visible until the
        /// first timer event picks a phase.
        /// </summary>
        private void OnEnable()
        {
            _timers.OnEnable();
        }
        
        /// <summary>
        /// Must run once GameLoop_Timer exists; if it is missing only an error is logged and no HUD
        /// updates arrive. Calling it twice without Unsubscribe attaches each handler twice, so
        /// every event would be handled twice.
        /// </summary>
        public void Subscribe()
        {
            if (GameLoop_Timer.Instance != null)
            {
                GameLoop_Timer.Instance.OnTimerChangeEvent += UpdateTimer;
                GameLoop_Timer.Instance.OnPrepareStartEvent += OnPrepareStart;
                GameLoop_Timer.Instance.OnKingOfTheHillStatsChangeEvent += UpdateKingOfTheHillStats;
            }
            else
            {
                Debug.LogError("GameLoop_Timer.Instance is null");
            }

        }
        
        /// <summary>
        /// Detaches the same three handlers, then destroys the roster even when the timer instance
        /// is already gone.
        /// </summary>
        public void Unsubscribe()
        {
            if (GameLoop_Timer.Instance != null)
            {
                Debug.LogWarning("Unsubscribe");
                GameLoop_Timer.Instance.OnTimerChangeEvent -= UpdateTimer;
                GameLoop_Timer.Instance.OnPrepareStartEvent -= OnPrepareStart;
                GameLoop_Timer.Instance.OnKingOfTheHillStatsChangeEvent -= UpdateKingOfTheHillStats;
            }
            
            ClearAllPlayers();
        }

        private void UpdateKingOfTheHillStats(CaptureData data)
        {
            _interfaceKingOfTheHill.UpdateStats(data);
        }

        private void OnPrepareStart()
        {
            Debug.LogWarning("OnStartPrepare");
        }
        
        /// <summary>
        /// Swaps the roster sides: every enemy view moves to my team, and every my-team view except
        /// the one for connection moves to the enemy side. That one is appended last to my team
        /// with the local character's team type. A connection found only among enemies moves with
        /// the other enemies.
        /// </summary>
        public void OnPlayerTeamChanged(FishNet.Connection.NetworkConnection connection)
        {
            // Snapshots are taken first because both lists are cleared and rebuilt below.
            List<PlayerViewCollector> myTeamCopy = new List<PlayerViewCollector>();
            List<PlayerViewCollector> enemyTeamCopy = new List<PlayerViewCollector>();
    
            PlayerViewCollector playerToMove = null;

            for (int i = 0; i < _playerMyTeam.Count; i++)
            {
                if (_playerMyTeam[i].Connection != connection)
                {
                    myTeamCopy.Add(_playerMyTeam[i]);
                }
                else
                {
                    playerToMove = _playerMyTeam[i];
                }
            }

            for (int i = 0; i < _playerEnemyTeam.Count; i++)
            {
                enemyTeamCopy.Add(_playerEnemyTeam[i]);
            }


            _playerMyTeam.Clear();
            _playerEnemyTeam.Clear();
            
            TeamType teamType = InterfaceManager.Instance.Character.Info.TeamType;
            
            for (int i = 0; i < enemyTeamCopy.Count; i++)
            {
                PlayerViewCollector item = enemyTeamCopy[i];
                _playerMyTeam.Add(item);
                
                item.transform.SetParent(_parentSetMyTeam);
                // Re-applies the view's own values after reparenting.
                item.Set(item.Connection, item.IndexCharacter, item.TeamType);
            }
            
            for (int i = 0; i < myTeamCopy.Count; i++)
            {
                PlayerViewCollector item = myTeamCopy[i];
                _playerEnemyTeam.Add(item);
                
                item.transform.SetParent(_parentSetEnemyTeam);
                item.Set(item.Connection, item.IndexCharacter, item.TeamType);
            }
            
            // Only this view receives a new team value; the others keep the team they were spawned
            // with.
            if (playerToMove != null)
            {
                _playerMyTeam.Add(playerToMove);
                
                playerToMove.transform.SetParent(_parentSetMyTeam);
                playerToMove.Set(playerToMove.Connection, playerToMove.IndexCharacter, InterfaceManager.Instance.Character.Info.TeamType);
            }
        }
        
        /// <summary>
        /// While TimePrepare is above zero the prepare countdown is shown whatever the mode, e.g.
        /// TimePrepare 5 on a KingOfTheHill map shows 00:05 in the prepare group. After that the
        /// map's match type picks the group, and a type with no case here, such as FlagCapture,
        /// leaves the display unchanged. Nothing happens while no map is loaded.
        /// </summary>
        private void UpdateTimer(TimerData timerData)
        {
            if (GameLoopManager.Instance != null && GameLoopManager.Instance.GetCurrentMap() != null)
            {
                if (timerData.TimePrepare > 0)
                {
                    _timers.UpdatePrepare(timerData.TimePrepare);
                }
                else
                {
                    switch (GameLoopManager.Instance?.GetCurrentMap().MatchTypeInfo)
                    {
                        case MatchType.Free:
                            _timers.UpdateFree(timerData.TimeFree);
                            break;
                        case MatchType.KingOfTheHill:
                            _timers.UpdateKingOfTheHill(timerData.TimeKingOfTheHillBlue, timerData.TimeKingOfTheHillYellow);
                            break;
                        case MatchType.PointCapture:
                            _timers.UpdateMultiCapture(timerData.TimeMultiCapture);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Creates one roster view per connection; a connection already in either list is ignored.
        /// A player joins my team only when its team equals the local one and is not None, so None
        /// players always land on the enemy side.
        /// </summary>
        public void SpawnPlayerView(FishNet.Connection.NetworkConnection connection, int indexCharacter, TeamType teamNewPlayer){
            bool playerExists = _playerMyTeam.Any(x => x.Connection == connection) || _playerEnemyTeam.Any(x => x.Connection == connection);
            if (playerExists)
                return;
            
            TeamType teamType = InterfaceManager.Instance.Character.Info.TeamType;
            bool isMyTeam = teamNewPlayer == teamType && teamNewPlayer != TeamType.None;
            
            // The instance is configured first and then parented into the container that matches
            // the list it joins.
            GameObject go = Instantiate(_prefab);
            PlayerViewCollector playerView = go.GetComponent<PlayerViewCollector>();
            playerView.Set(connection, indexCharacter, teamNewPlayer);
            
            if ( isMyTeam)
            {
                go.transform.SetParent(_parentSetMyTeam);
                _playerMyTeam.Add(playerView);
            }
            else
            {
                go.transform.SetParent(_parentSetEnemyTeam);
                _playerEnemyTeam.Add(playerView);
            }
        }
        
        /// <summary>
        /// Destroys and removes the views for connection in both lists; an unknown connection
        /// changes nothing.
        /// </summary>
        public void DespawnPlayerView(FishNet.Connection.NetworkConnection connection)
        {
            for (int i = 0; i < _playerMyTeam.Count; i++)
            {
                if (_playerMyTeam[i].Connection == connection)
                {
                    Destroy(_playerMyTeam[i].gameObject);
                    _playerMyTeam.RemoveAt(i);
                }
            }

            for (int i = 0; i < _playerEnemyTeam.Count; i++)
            {
                if(_playerEnemyTeam[i].Connection == connection)
                {
                    Destroy(_playerEnemyTeam[i].gameObject);
                    _playerEnemyTeam.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// This overload only recolours the left image, and only for Blue; other teams and the
        /// roster are left untouched.
        /// </summary>
        public void OnPlayerTeamChanged(FishNet.Connection.NetworkConnection connection, TeamType teamType)
        {
            if (teamType == TeamType.Blue)
            {
                _imageLeft.color = GeneralFunc.Instance.Const.ColorBlueTeam;
            }
        }

        /// <summary>
        /// Only my-team views are searched, so index changes for enemy players are ignored without
        /// any log.
        /// </summary>
        public void ChangeIndexCharacter(FishNet.Connection.NetworkConnection connection, int index)
        {
            PlayerViewCollector playerView = _playerMyTeam.FirstOrDefault(x => x.Connection == connection);
            if (playerView != null)
            {
                playerView.SetIndexCharacter(index);
            }
        }
        
        /// <summary>
        /// Same my-team-only lookup, but a miss is logged with the client id.
        /// </summary>
        public void ChangeColorPreview(FishNet.Connection.NetworkConnection connection, Color color)
        {
            var playerView = _playerMyTeam.FirstOrDefault(x => x.Connection == connection);
    
            if (playerView != null)
            {
                playerView.ChangeColorPreview(color);
            }
            else
            {
                Debug.LogWarning($"PlayerViewCollector not found for connection {connection.ClientId}");
            }
        }
        
        /// <summary>
        /// Builds the roster from the replicated player dictionary, and only when both lists are
        /// empty, so it works as an initial fill. The team comes from the Enemy component on the
        /// connection's first object. Without that object or component the player is spawned as
        /// None and lands on the enemy side.
        /// </summary>
        public void Sync(SyncDictionary<FishNet.Connection.NetworkConnection, GamePlayerData> playerData)
        {
            if (_playerEnemyTeam.Count > 0 || _playerMyTeam.Count > 0)
                return;
            
            foreach (var item in playerData)
            { 
                var teamType = TeamType.None;
                
                if (item.Key.FirstObject != null)
                {
                    if (item.Key.FirstObject.TryGetComponent<Enemy>(out var enemy))
                    {
                        teamType = enemy.GetTeam();
                    }
                }
                else
                {
                    Debug.LogWarning($"FirstObject is null for connection {item.Key.ClientId}");
                }
                
                SpawnPlayerView(item.Key, item.Value.IndexCharacter, teamType);
            }
        }

        /// <summary>
        /// Unity's overloaded null check skips views already destroyed elsewhere; the lists are
        /// cleared afterwards so they keep no dead references.
        /// </summary>
        public void ClearAllPlayers()
        {
            foreach (var item in _playerMyTeam)
            {
                if (item != null)
                {
                    Destroy(item.gameObject);
                }
            }
            
            foreach (var item in _playerEnemyTeam)
            {
                if (item != null)
                {
                    Destroy(item.gameObject);
                }
            }
            
            _playerMyTeam.Clear();
            _playerEnemyTeam.Clear();
        }
        
        [Serializable]
        class Timers
        {
            [SerializeField] private CanvasGroup _canvasGroupPrepare;
            [SerializeField] private Text _textTimerPrepare;

            [SerializeField] private CanvasGroup _canvasGroupFree;
            [SerializeField] private Text _textTimerFree;

            [SerializeField] private CanvasGroup _canvasGroupKingOfTheHill;
            [SerializeField] private Text _textTimerKingOfTheHillBlue;
            [SerializeField] private Text _textTimerKingOfTheHillYellow;
            
            [SerializeField] private CanvasGroup _canvasGroupMultiCapture;
            [SerializeField] private Text _timerMultiCapture;
            
            public void OnEnable()
            {
                _canvasGroupFree.alpha = 0;
                _canvasGroupPrepare.alpha = 0;
                _canvasGroupKingOfTheHill.alpha = 0;
                _canvasGroupMultiCapture.alpha = 0;
            }
            
            public void UpdatePrepare(float time)
            {
                _canvasGroupPrepare.alpha = 1;
                _canvasGroupFree.alpha = 0;
                _canvasGroupKingOfTheHill.alpha = 0;
                _canvasGroupMultiCapture.alpha = 0;
                
                UpdateTimer(_textTimerPrepare, time);
            }
            
            public void UpdateMultiCapture(float time)
            {
                _canvasGroupMultiCapture.alpha = 1;
                _canvasGroupPrepare.alpha = 0;
                _canvasGroupFree.alpha = 0;
                _canvasGroupKingOfTheHill.alpha = 0;
                
                UpdateTimer(_timerMultiCapture, time);
            }
            
            public void UpdateFree(float time)
            {
                _canvasGroupPrepare.alpha = 0;
                _canvasGroupFree.alpha = 1;
                _canvasGroupKingOfTheHill.alpha = 0;
                _canvasGroupMultiCapture.alpha = 0;
                
                UpdateTimer(_textTimerFree, time);
            }
            
            public void UpdateKingOfTheHill(float timeBlue, float timeYellow)
            {
                _canvasGroupFree.alpha = 0;
                _canvasGroupKingOfTheHill.alpha = 1;
                _canvasGroupPrepare.alpha = 0;
                _canvasGroupMultiCapture.alpha = 0;

                // Labels are filled from the local team's point of view: for Red, the yellow time
                // goes into the label named Blue and the blue time into the Yellow one. Any other
                // team type leaves both texts unchanged.
                TeamType teamType = InterfaceManager.Instance.Character.Info.TeamType;
                
                switch (teamType)
                {
                    case TeamType.Blue:
                        UpdateTimer(_textTimerKingOfTheHillBlue, timeBlue);
                        UpdateTimer(_textTimerKingOfTheHillYellow, timeYellow);
                        break;
                    case TeamType.Red:
                        UpdateTimer(_textTimerKingOfTheHillBlue, timeYellow);
                        UpdateTimer(_textTimerKingOfTheHillYellow, timeBlue);
                        break;
                }
            }
            
            /// <summary>
            /// Formats seconds as mm:ss and adds hh: only from one hour up; fractions are floored.
            /// Example: 3725 s gives hours 1, minutes 125/60 = 2, seconds 5, shown as 01:02:05,
            /// while 125 s gives 02:05.
            /// </summary>
            private void UpdateTimer(Text text, float time)
            {
                int hours = Mathf.FloorToInt(time / 3600f);
                int minutes = Mathf.FloorToInt((time % 3600f) / 60f);
                int seconds = Mathf.FloorToInt(time % 60f);
                if (hours > 0)
                {
                    text.text = $"{hours:00}:{minutes:00}:{seconds:00}";
                }
                else
                {
                    text.text = $"{minutes:00}:{seconds:00}";
                }
            }
        }
        
        [Serializable]
        public class Interface_KingOfTheHill
        {
            [SerializeField] private CanvasGroup _canvasGroupTextPlayers;
            [SerializeField] private Text _textCountPlayerBlue;
            [SerializeField] private Text _textCountPlayerYellow;
            
            [SerializeField] private Slider _sliderCapture;

            
            public void OnEnable()
            {
                _canvasGroupTextPlayers.alpha = 0;

                _sliderCapture.gameObject.SetActive(false);
            }
            
            public void Reset()
            {
                _canvasGroupTextPlayers.alpha = 0;
                
                _sliderCapture.gameObject.SetActive(false);
                
                _textCountPlayerBlue.text = "0";
                _textCountPlayerYellow.text = "0";
                _sliderCapture.value = 0;
            }
            
            public void UpdateStats(CaptureData data)
            {
                if (data.IsCapturing)
                {
                    _sliderCapture.gameObject.SetActive(true);
                    // The slider value is progress as a fraction of the full capture time, e.g.
                    // progress 3 of 6 sets 0.5.
                    _sliderCapture.value = data.CaptureProgress / data.MaxTimeToCapture;
                }
                else
                {
                    _sliderCapture.gameObject.SetActive(false);
                }
                
                // Counts are shown on every update, whether or not a capture is in progress.
                _canvasGroupTextPlayers.alpha = 1;
                _textCountPlayerBlue.text = data.PlayersInTriggerBlue.ToString();
                _textCountPlayerYellow.text = data.PlayersInTriggerYellow.ToString();
            }
        }
        
        [Serializable]
        public class RoundView
        {
            [SerializeField] private CanvasGroup _canvasGroup;
            [SerializeField] private Image[] _imageLeft;
            [SerializeField] private Image[] _imageRight;
            
            
            public void Enable()
            {
                _canvasGroup.alpha = 1;
            }
            
            public void Disable()
            {
                 _canvasGroup.alpha = 0;
            }
            
            public void UpdateRoundView(int countRoundBlue, int countRoundYellow)
            {
                Debug.LogWarning(countRoundBlue + " " + countRoundYellow);
                
                _canvasGroup.alpha = 1;

                // Left pips follow the local team and right pips the opponent. Example: blue 1,
                // yellow 2 with a local Red player lights both left pips and only the first right
                // pip. Counts above 2 look the same as 2, and other team types change no pip.
                TeamType teamType = InterfaceManager.Instance.Character.Info.TeamType;
                
                switch (teamType)
                {
                    case TeamType.Blue:
                        _imageLeft[0].enabled = countRoundBlue > 0;
                        _imageLeft[1].enabled = countRoundBlue > 1;
                        _imageRight[0].enabled = countRoundYellow > 0;
                        _imageRight[1].enabled = countRoundYellow > 1;
                        break;
                    case TeamType.Red:
                        _imageLeft[0].enabled = countRoundYellow > 0;
                        _imageLeft[1].enabled = countRoundYellow > 1;
                        _imageRight[0].enabled = countRoundBlue > 0;
                        _imageRight[1].enabled = countRoundBlue > 1;
                        break;
                }
            }
            
            /// <summary>
            /// Turns off every pip but leaves the canvas group alpha as it is.
            /// </summary>
            public void Reset()
            {
                foreach (var item in _imageLeft)
                {
                    item.enabled = false;
                }
                
                foreach (var item in _imageRight)
                {
                    item.enabled = false;
                }
            }
        }
    }
}
