/*
 * Keeps a scoreboard of player rows keyed by NetworkConnection, held in two lists: rows whose team
 * matched the local character's team (read from InterfaceManager) when they were added, and all
 * other rows. Each row is instantiated from a prefab under the left parent for Blue or the right
 * parent for any other team. After any change the rows are sorted by score, highest first, and
 * their sibling order is rewritten to match. The left and right count labels are then refreshed.
 * Sync builds the whole list once from a networked dictionary, while SpawnPlayerInfoTab, SetScore,
 * DespawnPlayerInfoTab and OnPlayerTeamChanged edit it one row at a time.
 */
using System.Collections.Generic;
using UnityEngine;
using FishNet.Connection;
using General.Data;
using System.Linq;
using Game.Loop;
namespace General.Interface
{
    public class Interface_PlayerList : Interface_Base
    {
        [SerializeField]
        private Transform _parentLeft;
        [SerializeField]
        private Transform _parentRight;

        [SerializeField]
        private GameObject _prefab;

        [SerializeField]
        private UnityEngine.UI.Text _textCountPlayersLeft;
        [SerializeField]
        private UnityEngine.UI.Text _textCountPlayersRight;

        /// <summary>
        /// Both lists are replaced by new List instances on every sort, so any outside reference to
        /// an old list instance goes stale after a spawn, score change or team change.
        /// </summary>
        private List<PlayerInfoTabCollector> _playersMyTeam = new List<PlayerInfoTabCollector>();
        private List<PlayerInfoTabCollector> _playersEnemyTeam = new List<PlayerInfoTabCollector>();

        private void Awake()
        {
            // UpdatePlayerCounts runs here so both labels show a count of zero before any row
            // exists; it needs GeneralFunc.Instance and InterfaceManager's character to be
            // available at Awake.
            Disable();
            UpdatePlayerCounts();
        }

        public void Unsubscribe()
        {
            ClearAllPlayers();
        }

        public void SpawnPlayerInfoTab(NetworkConnection connection, GamePlayerData playerData, TeamType teamType)
        {
            // A connection already present in either list is rejected with a warning, so calling
            // Sync after incremental spawns, or spawning twice, cannot create two rows for one
            // player.
            bool playerExists = _playersMyTeam.Any(x => x != null && x.Connection == connection) ||
                               _playersEnemyTeam.Any(x => x != null && x.Connection == connection);
            
            if (playerExists)
            {
                Debug.LogWarning($"Player with connection {connection.ClientId} already exists in the list");
                return;
            }

            // Only TeamType.Blue goes to the left parent; Red, None and any other value go to the
            // right.
            var parent = teamType == TeamType.Blue ? _parentLeft : _parentRight;


            // The prefab must carry a PlayerInfoTabCollector, since the result of GetComponent is
            // used without a check.
            var playerInfoTab = Instantiate(_prefab, parent).GetComponent<PlayerInfoTabCollector>();
            playerInfoTab.Set(connection, playerData.Level, playerData.Name, teamType, playerData.IndexCharacter, playerData.Score);

            // Добавляем в соответствующий список
            var isMyTeam = teamType == InterfaceManager.Instance.Character.Info.TeamType;
            // A row whose team is None lands in the enemy list unless the local character's team
            // is also None.
            if (isMyTeam)
                _playersMyTeam.Add(playerInfoTab);
            else
                _playersEnemyTeam.Add(playerInfoTab);

            // New rows are appended at the end, so the sort is what moves them into score order
            // before the labels are recounted.
            SortPlayersByScore();
            UpdatePlayerCounts();
        }

        public void SetScore(NetworkConnection connection, int score)
        {
            var pl = _playersMyTeam.FirstOrDefault(x => x.Connection == connection);
            if (pl == null)
            {
                pl = _playersEnemyTeam.FirstOrDefault(x => x.Connection == connection);
            }

            if (pl != null)
            {
                pl.SetScore(score);
                // A score change only reorders rows; the counts stay the same, so the labels are
                // not refreshed here.
                SortPlayersByScore();
            }
            else
            {
                Debug.LogWarning("SetScore: " + connection.ClientId + " " + score);
            }
        }

        /// <summary>
        /// OrderByDescending is a stable sort, so tied rows keep their previous relative order. For
        /// example, scores 5, 10, 10 become 10, 10, 5, and the two tens stay in the order they had.
        /// </summary>
        private void SortPlayersByScore()
        {
            // Сортируем по убыванию score
            _playersMyTeam = _playersMyTeam.OrderByDescending(x => x.Score).ToList();
            _playersEnemyTeam = _playersEnemyTeam.OrderByDescending(x => x.Score).ToList();
            
            UpdatePlayerOrderInHierarchy();
        }

        /// <summary>
        /// Each row's sibling index is set to its position in its list, so the top scorer becomes
        /// the first child of its parent.
        /// </summary>
        private void UpdatePlayerOrderInHierarchy()
        {
            // Обновляем позиции в иерархии согласно отсортированному списку
            for (int i = 0; i < _playersMyTeam.Count; i++)
            {
                // Unity reports a destroyed object as equal to null, so rows whose GameObject has
                // been destroyed are skipped here instead of throwing.
                if (_playersMyTeam[i] != null)
                {
                    _playersMyTeam[i].transform.SetSiblingIndex(i);
                }
            }
            
            for (int i = 0; i < _playersEnemyTeam.Count; i++)
            {
                if (_playersEnemyTeam[i] != null)
                {
                    _playersEnemyTeam[i].transform.SetSiblingIndex(i);
                }
            }
        }

        /// <summary>
        /// Runs only while both lists are empty. Each player's team is read from an Enemy component
        /// on the connection's first object. When that object or component is missing, the team
        /// stays None, so the row goes to the right side.
        /// </summary>
        public void Sync(FishNet.Object.Synchronizing.SyncDictionary<NetworkConnection, GamePlayerData> playerData)
        {
            // Проверяем, не заполнен ли список уже
            if (_playersMyTeam.Count > 0 || _playersEnemyTeam.Count > 0)
            {
                Debug.LogWarning("Player list is not empty, skipping sync to avoid duplicates");
                return;
            }
            
            foreach (var player in playerData)
            {
                TeamType teamType = TeamType.None;
                if (player.Key.FirstObject != null)
                {
                    if (player.Key.FirstObject.TryGetComponent(out Game.Enemy.Enemy enemy))
                    {
                        teamType = enemy.GetTeam();
                    }
                }
                else
                {
                    Debug.LogWarning($"FirstObject is null for connection {player.Key.ClientId}");
                }

                // Создаем ячейку для каждого игрока
                SpawnPlayerInfoTab(player.Key, player.Value, teamType);
            }
            
            // Each spawn already sorts and recounts. This final pass also covers an empty
            // dictionary, where no spawn runs and the labels would otherwise never be refreshed.
            SortPlayersByScore();
            UpdatePlayerCounts();
        }

        /// <summary>
        /// Removes the first row for the connection, searching the local team's list first.
        /// Removing an item keeps the remaining rows in score order, so no re-sort is needed. An
        /// unknown connection changes nothing.
        /// </summary>
        public void DespawnPlayerInfoTab(NetworkConnection connection)
        {
            // Ищем в списке игроков нашей команды
            for (int i = 0; i < _playersMyTeam.Count; i++)
            {
                if (_playersMyTeam[i] != null && _playersMyTeam[i].Connection == connection)
                {
                    // Destroy is deferred until the end of the frame, but the row is removed from
                    // the list at once, so later calls in the same frame no longer see it.
                    Destroy(_playersMyTeam[i].gameObject);
                    _playersMyTeam.RemoveAt(i);
                    UpdatePlayerCounts();
                    return;
                }
            }

            // Ищем в списке игроков вражеской команды
            for (int i = 0; i < _playersEnemyTeam.Count; i++)
            {
                if (_playersEnemyTeam[i] != null && _playersEnemyTeam[i].Connection == connection)
                {
                    Destroy(_playersEnemyTeam[i].gameObject);
                    _playersEnemyTeam.RemoveAt(i);
                    UpdatePlayerCounts();
                    return;
                }
            }
        }

        /// <summary>
        /// Unsubscribe delegates here. Every row's GameObject is destroyed before both lists are
        /// emptied, and the labels then drop to zero.
        /// </summary>
        public void ClearAllPlayers()
        {
            // Очищаем список игроков нашей команды
            foreach (var player in _playersMyTeam)
            {
                if (player != null)
                {
                    Destroy(player.gameObject);
                }
            }

            // Очищаем список игроков вражеской команды
            foreach (var player in _playersEnemyTeam)
            {
                if (player != null)
                {
                    Destroy(player.gameObject);
                }
            }

            _playersMyTeam.Clear();
            _playersEnemyTeam.Clear();
            UpdatePlayerCounts();
        }

        private void UpdatePlayerCounts()
        {
            // Проверяем, что GeneralFunc.Instance не null
            if (GeneralFunc.Instance == null)
            {
                // Without GeneralFunc the suffix cannot be built, so both labels keep their
                // previous text.
                Debug.LogWarning("GeneralFunc.Instance is null in UpdatePlayerCounts");
                return;
            }
            
            // Синие стоят слева, красные справа
            bool isMyTeamLeft = InterfaceManager.Instance.Character.Info.TeamType == TeamType.Blue;
            // Blue is always shown on the left. For example, with a local Red character, 3 rows in
            // the local team's list and 2 in the enemy list, the left label shows 2 and the right
            // label shows 3.
            int leftCount = isMyTeamLeft ? _playersMyTeam.Count : _playersEnemyTeam.Count;
            int rightCount = isMyTeamLeft ? _playersEnemyTeam.Count : _playersMyTeam.Count;
            
            if (_textCountPlayersLeft != null)
            {
                _textCountPlayersLeft.text = $"{leftCount}{GeneralFunc.Instance.GetAddable(leftCount)}";
            }
            
            if (_textCountPlayersRight != null)
            {
                _textCountPlayersRight.text = $"{rightCount}{GeneralFunc.Instance.GetAddable(rightCount)}";
            }
        }
        /// <summary>
        /// Only the local team's list is searched, so a connection found only among enemy rows is
        /// ignored.
        /// </summary>
        public void ChangeIndexCharacter(NetworkConnection connection, int index)
        {
            var pl = _playersMyTeam.FirstOrDefault(x => x.Connection == connection);
            if (pl != null)
            {
                pl.SetIndexCharacter(index);
            }
        }

        /// <summary>
        /// Swaps the two lists. Former enemy rows join the local team's list and take the local
        /// team. Former local-team rows other than the given connection move to the enemy list and
        /// take the opposite team. For example, with local team Blue, my list [A, B], enemy list
        /// [C] and the connection being B's, the result is my list [C, B] and enemy list [A]; C and
        /// B are set to Blue and A to Red.
        /// </summary>
        public void OnPlayerTeamChanged(NetworkConnection connection)
        {
            // Ищем игрока в обоих списках
            var playersMyTeamCopy = new List<PlayerInfoTabCollector>();
            var playersEnemyTeamCopy = new List<PlayerInfoTabCollector>();
            PlayerInfoTabCollector playerToMove = null;

            // Копируем все игроки
            for (int i = 0; i < _playersMyTeam.Count; i++)
            {
                if (_playersMyTeam[i].Connection != connection)
                {
                    playersMyTeamCopy.Add(_playersMyTeam[i]);
                }
                else
                {
                    playerToMove = _playersMyTeam[i];
                }
            }

            for (int i = 0; i < _playersEnemyTeam.Count; i++)
            {
                playersEnemyTeamCopy.Add(_playersEnemyTeam[i]);
            }

            // Полностью обновляем списки, чтобы свап работал корректно
            _playersMyTeam.Clear();
            _playersEnemyTeam.Clear();

            // После смены команды:
            // - в playersMyTeamCopy — игроки, кроме переданного (их больше не считаем своей командой)
            // - playerToMove — игрок, которого коннект указал (его больше НЕ нужно трогать в этом цикле)
            // - в playersEnemyTeamCopy — игроки, которые раньше были в другой команде

            Transform targetParentForOthers = InterfaceManager.Instance.Character.Info.TeamType == TeamType.Blue ? _parentLeft : _parentRight;
            // A local Blue character makes the others Red; any other local team makes them Blue.
            TeamType expectedTeamForCopiedPlayers = InterfaceManager.Instance.Character.Info.TeamType == TeamType.Blue ? TeamType.Red : TeamType.Blue;
            TeamType myTeamForLocalPlayer = InterfaceManager.Instance.Character.Info.TeamType;

            // Игроки бывшей вражеской команды оказываются в "моей" команде в новом интерфейсе
            for (int i = 0; i < playersEnemyTeamCopy.Count; i++)
            {
                var player = playersEnemyTeamCopy[i];
                // Кладём в "свою" команду (по смене стороны)
                _playersMyTeam.Add(player);
                player.SetTeam(myTeamForLocalPlayer);
            }

            // Те, кто был в "своей команде" раньше, должны отправиться в "команду врагов", кроме переданного
            for (int i = 0; i < playersMyTeamCopy.Count; i++)
            {
                var player = playersMyTeamCopy[i];
                _playersEnemyTeam.Add(player);
                player.SetTeam(expectedTeamForCopiedPlayers);
            }

            // А переданный игрок встаёт в свою команду
            if (playerToMove != null)
            {
                // Only this row is reparented, under the local team's side. Other rows keep their
                // current parent and only have their team value changed.
                _playersMyTeam.Add(playerToMove);
                playerToMove.transform.SetParent(targetParentForOthers);
                playerToMove.SetTeam(myTeamForLocalPlayer);
            }

            // Обновляем отображение
            SortPlayersByScore();
            UpdatePlayerCounts();
        }

        /// <summary>
        /// Получить счет игрока по connection
        /// </summary>
        /// <param name="connection">Connection игрока</param>
        /// <returns>Счет игрока или 0 если игрок не найден</returns>
        public int GetPlayerScore(NetworkConnection connection)
        {
            // The local team's list is searched before the enemy list, and the first matching row
            // wins.
            var player = _playersMyTeam.FirstOrDefault(x => x.Connection == connection);
            if (player != null)
            {
                return player.Score;
            }

            player = _playersEnemyTeam.FirstOrDefault(x => x.Connection == connection);
            if (player != null)
            {
                return player.Score;
            }

            // An unknown connection returns 0, which looks the same to the caller as a real score
            // of zero.
            Debug.LogWarning($"Player with connection {connection.ClientId} not found in player list");
            return 0;
        }

    }
}
