/*
 * Runs a per-match map vote. When the vote panel opens, Spawn builds up to three buttons for maps
 * of the current match type, resets the synced tallies and, on the server, starts the vote
 * countdown. A click on a client sends the choice to the server through Server_AddVote, which
 * keeps one vote per connection in _playerVotes and per-map totals in _voteCount; clients redraw
 * counts from the change callback of that dictionary. Timer ticks update the countdown text on
 * clients and, on the server, call FinishVoting once time runs out, which picks a winner and hands
 * it to GameLoopManager. Clicks and finishing are both gated by MatchViewVoteManager.MapVoteState.
 */
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using MasterServerToolkit.Networking;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Game.Loop;

namespace General.Interface
{
    public class MatchViewVoteCollector : NetworkBehaviour
    {
        /// <summary>
        /// Assigned in Awake; MatchViewVoteManager reaches the collector through this to spawn and
        /// despawn buttons.
        /// </summary>
        public static MatchViewVoteCollector Instance;
        private const int MAX_MAP_TO_VOTE = 3;
        /// <summary>
        /// Seconds passed to GameLoop_Timer.StartVoteTimer when the server starts a vote.
        /// </summary>
        private const float VOTE_DURATION = 20f;
        [SerializeField] private Transform _parent;
        [SerializeField] private GameObject _prefab;
        [SerializeField] private Text _textTimer;
    
        /// <summary>
        /// Buttons currently shown, filled by Spawn and emptied by Despawn. On the server this list
        /// also decides which maps IsOfferedMap accepts.
        /// </summary>
        private List<MatchViewVoteInfo> _voteInfos = new List<MatchViewVoteInfo>();
        /// <summary>
        /// Votes per map. A map whose count drops to zero loses its key rather than holding 0, so
        /// Count == 0 means nobody has voted and a missing key reads as zero votes.
        /// </summary>
        public readonly SyncDictionary<MatchMapType, int> _voteCount = new SyncDictionary<MatchMapType, int>();
        /// <summary>
        /// Last vote of each connection, so a repeat vote from the same player moves the vote
        /// instead of adding one.
        /// </summary>
        public readonly SyncDictionary<NetworkConnection, MatchMapType> _playerVotes = new SyncDictionary<NetworkConnection, MatchMapType>();
    
        /// <summary>
        /// This client's own pick, used to outline its button; None while it has not voted.
        /// </summary>
        private MatchMapType _currentPlayerVote;
        /// <summary>
        /// Set after a local click and cleared by Spawn or StartVoting; while true, further clicks
        /// are refused.
        /// </summary>
        private bool _hasVoted = false;

        public override void Awake()
        {
            base.Awake();
            Instance = this;
            _voteCount.OnChange += OnVoteCountChanged;
            
            // Timer ticks drive both the countdown text and the server-side finish, so this
            // subscription is what ends a vote on time.
            if (GameLoop_Timer.Instance != null)
                GameLoop_Timer.Instance.OnVoteTimerChangeEvent += OnVoteTimerChanged;
        }
        
        private void OnDestroy()
        {
            _voteCount.OnChange -= OnVoteCountChanged;
            if (GameLoop_Timer.Instance != null) 
                GameLoop_Timer.Instance.OnVoteTimerChangeEvent -= OnVoteTimerChanged;
        }

        private void OnDisable()
        {
            // Disabling the object destroys the buttons and drops their click handlers.
            Despawn();
        }
        
        /// <summary>
        /// Ignores ticks while MapVoteState is false. The shown number is rounded up, e.g. 3.2
        /// seconds left displays 4.
        /// </summary>
        private void OnVoteTimerChanged(float timeLeft)
        {
            if (MatchViewVoteManager.Instance.MapVoteState.Value)
            {
                if (base.IsClientInitialized)
                {
                    _textTimer.text = Mathf.CeilToInt(timeLeft).ToString();
                }
                
                if (base.IsServerInitialized)
                {
                    // Checks the timer's own Remaining rather than the argument; at zero or below
                    // the server closes the vote.
                    if (GameLoop_Timer.Instance.VoteTimer.Remaining <= 0)
                    {
                        Debug.Log("Finish Voting becouse timer = 0");
                        FinishVoting();
                    }
                }
            }
        }
        
        /// <summary>
        /// Only the client side acts: it redraws every count, and if the map this player picked
        /// lost its key because its count hit zero, the outline is cleared.
        /// </summary>
        private void OnVoteCountChanged(SyncDictionaryOperation op, MatchMapType key, int value, bool asServer)
        {
            
            if (!asServer)
            {
                Debug.Log("Обновляем UI на клиенте");
                UpdateVoteCountUI();

                if (_currentPlayerVote == key && !_voteCount.ContainsKey(key))
                {
                    _currentPlayerVote = MatchMapType.None;
                    UpdateOutline();
                }
            }
        }
        
        private void UpdateVoteCountUI()
        {
            Debug.Log("UpdateVoteCountUI вызван");
            
            // Обновляем количество голосов для всех кнопок, даже если реимагируем, что все отображено верно
            foreach (MatchViewVoteInfo info in _voteInfos)
            {

                // Buttons whose info is not a MatchMapInfo are skipped; maps without a key show 0.
                if (info.MatchInfo is MatchMapInfo mapInfo)
                {
                    int votes = _voteCount.GetValueOrDefault(mapInfo.Type, 0);
                    Debug.Log($"Обновляем UI для {mapInfo.Type}: {votes}");
                    info.SetCount(votes);
                }
            }
        }

        /// <summary>
        /// Rebuilds the panel from scratch; MatchViewVoteManager calls it on the server and on each
        /// observer when the panel opens.
        /// </summary>
        public void Spawn(MatchType currentMatchType, GameLoopManager.MapList[] maps)
        {
            Despawn(); // Очищаем перед спавном
            SetButtonsInteractable(true); // Даем возможность голосовать снова
            _hasVoted = false;
            
            // Берем только первые 3 карты
            GameLoopManager.MapList[] limitedMaps = maps
                .Where(map => map.MatchTypeInfo == currentMatchType)
                .Take(MAX_MAP_TO_VOTE)
                .ToArray();

            // limitedMaps holds at most three maps of currentMatchType in list order; with five
            // matching maps, only the first three get buttons.
            foreach (GameLoopManager.MapList map in limitedMaps)
            {
                MatchViewVoteInfo matchListInfo = Instantiate(_prefab, _parent).GetComponent<MatchViewVoteInfo>();

                // Display data is looked up by map type in the shared constants table;
                // FirstOrDefault gives null when the type is absent.
                MatchMapInfo matchMapInfo = GeneralFunc.Instance.Const.MatchMaps.Types
                    .FirstOrDefault(m => m.Type == map.Type);

                if (matchMapInfo != null && matchListInfo != null)
                {                
                    matchListInfo.Init(matchMapInfo);
                    matchListInfo.SetCount(0);
                    matchListInfo.OnClickEvent += OnClickVoteInfo;
                    _voteInfos.Add(matchListInfo);
                }
                else
                {
                    // A map with no table entry gets no button, so fewer than three buttons can
                    // appear.
                    Destroy(matchListInfo?.gameObject);
                }
            }
            
            // Resets the local pick and both tallies, then zeroes and unlocks every button so
            // numbers from a previous vote never show.
            _currentPlayerVote = MatchMapType.None;
            _voteCount.Clear();
            _playerVotes.Clear();
            
            foreach (var info in _voteInfos)
            {
                info.SetCount(0);
                info.SetOutline(false);
                info.SetInteractable(true);
            }

            // Only the server runs the countdown; clients just display what the timer currently
            // reports.
            if (base.IsServerInitialized)
            {
                Debug.Log("StartVoteTimer");
                GameLoop_Timer.Instance.StartVoteTimer(VOTE_DURATION);
            }
            else
            {
                Debug.Log("Timer not start because not server");
            }

            if (_textTimer != null && GameLoop_Timer.Instance != null)
                _textTimer.text = Mathf.CeilToInt(GameLoop_Timer.Instance.VoteTimer.Remaining).ToString();
        }

        /// <summary>
        /// Server-side close of the vote: locks every button and passes the winner to
        /// GameLoopManager.HideVoteMap.
        /// </summary>
        private void FinishVoting()
        {
            if (!MatchViewVoteManager.Instance.MapVoteState.Value) return;
            
            MatchMapType winner = DetermineWinner();

            foreach (MatchViewVoteInfo info in _voteInfos)
            {
                info.SetOutline(false);
                info.SetInteractable(false);
            }
            
            Debug.LogWarning("End timer");
            GameLoopManager.Instance.HideVoteMap(winner);
        }

        /// <summary>
        /// Picks the map with the most votes and breaks ties at random. Example: counts A:2, B:2,
        /// C:1 give maxVotes 2 and topVotedMaps [A, B], and Random.Range(0, 2) returns index 0 or
        /// 1. With no votes, any offered map is chosen at random, or None when there are no
        /// buttons.
        /// </summary>
        private MatchMapType DetermineWinner()
        {
            if (_voteCount.Count == 0)
            {
                // Если никто не голосовал, выбираем случайную карту
                List<MatchMapInfo> allMaps = _voteInfos
                    .Select(v => v.MatchInfo as MatchMapInfo)
                    .Where(m => m != null)
                    .ToList();

                return allMaps.Count > 0
                    ? allMaps[UnityEngine.Random.Range(0, allMaps.Count)].Type
                    : MatchMapType.None;
            }

            // Находим макс кол-во голосов
            int maxVotes = _voteCount.Values.Max();
            List<KeyValuePair<MatchMapType, int>> topVotedMaps = _voteCount.Where(kvp => kvp.Value == maxVotes).ToList();

            // Если только одна карта с макс голосов, она победитель
            // Else - выбираем рандом из победивших
            return topVotedMaps.Count == 1
                ? topVotedMaps[0].Key
                : topVotedMaps[UnityEngine.Random.Range(0, topVotedMaps.Count)].Key;
        }

        /// <summary>
        /// Returns true only when a vote was sent. A click is refused while MapVoteState is false,
        /// for info that is not a map, or once this client has voted.
        /// </summary>
        private bool OnClickVoteInfo(MatchInfo matchInfo)
        {
            bool canVote = MatchViewVoteManager.Instance.MapVoteState.Value;
            MatchMapInfo mapInfo = default;
            
            if (canVote)
            {
                mapInfo = matchInfo as MatchMapInfo;
                canVote &= mapInfo != null;
            }
            
            if (!canVote) return false;
            
            // Если игрок уже проголосовал
            if (_hasVoted)
            {
                Debug.Log("Already voted");
                return false;
            }
            
            // The outline and lock are applied locally right away, without waiting for the
            // server's count to arrive through _voteCount.
            _currentPlayerVote = mapInfo.Type;
            Server_AddVote(mapInfo.Type);

            _hasVoted = true;
            UpdateOutline();
            
            SetButtonsInteractable(false);
            return true;
        }
        
        /// <summary>
        /// Withdraws this client's vote; the server ignores the request unless the map matches the
        /// vote it has recorded for this connection.
        /// </summary>
        private void CancelVote()
        {
            // Если игрок уже проголосовал, удаляем прошлый голос
            if (_currentPlayerVote != MatchMapType.None)
            {
                Server_RemoveVote(_currentPlayerVote);
                _currentPlayerVote = MatchMapType.None;
                UpdateOutline();
            }
            else
            {
                UpdateOutline();
            }
        }
        
        private void UpdateOutline()
        {
            foreach (MatchViewVoteInfo info in _voteInfos)
            {
                if (info.MatchInfo is MatchMapInfo mapInfo)
                {
                    bool hasOutline = mapInfo.Type == _currentPlayerVote;
                    info.SetOutline(hasOutline);
                }
            }
        }

        private void SetButtonsInteractable(bool interactable)
        {
            foreach (MatchViewVoteInfo voteInfo in _voteInfos)
            {
                voteInfo.SetInteractable(interactable);
            }
        }
        
        /// <summary>
        /// Resets a vote without rebuilding buttons: it clears the pick, tallies and counts, and
        /// restarts the countdown on the server.
        /// </summary>
        private void StartVoting()
        {
            _hasVoted = false;
            
            // Сбрасываем выбор
            _currentPlayerVote = MatchMapType.None;
            
            // Сбрасываем счётчики
            _voteCount.Clear();
            _playerVotes.Clear();
            
            // Обновляем UI кнопок
            foreach (var info in _voteInfos)
            {
                info.SetCount(0);
                info.SetOutline(false);
                info.SetInteractable(true);
            }
            
            // Серверный таймер
            if (base.IsServerInitialized)
            {
                GameLoop_Timer.Instance.StartVoteTimer(VOTE_DURATION);
            }

            if (_textTimer != null && GameLoop_Timer.Instance != null)
                _textTimer.text = Mathf.CeilToInt(GameLoop_Timer.Instance.VoteTimer.Remaining).ToString();
        }

        #region RPC

        /// <summary>
        /// RequireOwnership = false lets any client call this; FishNet fills the trailing
        /// connection with the caller, and the vote is dropped when it is null.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        private void Server_AddVote(MatchMapType matchMapType, NetworkConnection connection = null)
        {
            if (connection == null) return;
            // Rejects None and any map that has no button on the server.
            if (!IsOfferedMap(matchMapType)) return;

            // Если игрок уже голосовал, убираем его предыдущий голос
            if (_playerVotes.TryGetValue(connection, out MatchMapType oldVote))
            {
                RemoveVoteFromCount(oldVote);
            }
            
            // Добавляем новый голос
            _voteCount[matchMapType] = _voteCount.GetValueOrDefault(matchMapType, 0) + 1;
            _playerVotes[connection] = matchMapType;
        }
        
        [ServerRpc(RequireOwnership = false)]
        private void Server_RemoveVote(MatchMapType matchMapType, NetworkConnection connection = null)
        {
            if (connection == null)
            {
                Debug.LogError("Server_RemoveVote: connection is null");
                return;
            }

            // Removal happens only when the named map matches this connection's recorded vote, so
            // a stale or repeated request changes nothing.
            if (!_playerVotes.TryGetValue(connection, out MatchMapType recordedVote) || recordedVote != matchMapType)
                return;
            
            RemoveVoteFromCount(recordedVote);
            _playerVotes.Remove(connection);
        }

        #endregion

        private bool IsOfferedMap(MatchMapType mapType)
        {
            if (mapType == MatchMapType.None) return false;
            return _voteInfos.Any(v => v.MatchInfo is MatchMapInfo m && m.Type == mapType);
        }

        
        /// <summary>
        /// Decrements a map's tally and deletes the key instead of storing 0; maps with no key are
        /// ignored.
        /// </summary>
        private void RemoveVoteFromCount(MatchMapType mapType)
        {
            if (_voteCount.TryGetValue(mapType, out int currentCount))
            {
                if (currentCount > 1)
                {
                    _voteCount[mapType] = currentCount - 1;
                }
                else
                {
                    _voteCount.Remove(mapType);
                }
            }
        }
        
        /// <summary>
        /// Unsubscribes each button before destroying it, then empties the list; the tallies are
        /// left as they are.
        /// </summary>
        public void Despawn()
        {
            _currentPlayerVote = MatchMapType.None;
            foreach (MatchViewVoteInfo matchListInfo in _voteInfos)
            {
                matchListInfo.OnClickEvent -= OnClickVoteInfo;
                Destroy(matchListInfo.gameObject);
            }
            
            _voteInfos.Clear();
        }
    }
}
