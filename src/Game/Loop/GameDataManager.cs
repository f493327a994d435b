/*
 * Keeps each connected player's data and team on the server in two synchronized dictionaries keyed
 * by connection, and mirrors changes to client interfaces through RPCs. Server methods such as
 * AddPlayerData, ChangePlayerTeam, AddScore and RemovePlayerData change the dictionaries and mark
 * entries dirty. They then call an observers or target RPC, which updates the player views and
 * list tabs through InterfaceManager.Instance. Clients reach the server through server RPCs that
 * accept any caller and get answers back through target RPCs. Entries are added to and removed
 * from both dictionaries together, in AddPlayerData and RemovePlayerData.
 */
using System.Collections.Generic;
using System.Linq;
using FishNet;
using FishNet.Connection;
using General;
using General.Interface;
using UnityEngine;
using FishNet.Object;
using FishNet.Object.Synchronizing;

namespace Game.Loop
{
    public class GameDataManager : NetworkBehaviour
    {
        /// <summary>
        /// Set in Awake; if several instances exist, this refers to whichever one woke last.
        /// </summary>
        public static GameDataManager Instance;

        /// <summary>
        /// Values are changed in place by server methods, which then call Dirty on the key so the
        /// change reaches clients.
        /// </summary>
        public readonly SyncDictionary<NetworkConnection, GamePlayerData> _playerData = new SyncDictionary<NetworkConnection, GamePlayerData>();
        /// <summary>
        /// Holds the same keys as _playerData; a connection missing here reads as TeamType.None
        /// through GetPlayerTeam.
        /// </summary>
        public readonly SyncDictionary<NetworkConnection, TeamType> _playerTeams = new SyncDictionary<NetworkConnection, TeamType>();
        
        public override void Awake()
        {
            Instance = this;
        }

        private void ShowPlayerData()
        {
            foreach (var keyVal in _playerData)
            {
                Debug.Log(keyVal.Value.Name + " " + keyVal.Value.IndexCharacter + " " + keyVal.Value.Score + " ");
            }

            if (_playerData.Count == 0)
            {
                Debug.Log("No player data");
            }
        }

        [Server]
        private void ModifyData(NetworkConnection connection, int index)
        {
            if (_playerData.TryGetValue(connection, out var data))
            {
                data.IndexCharacter = index;
                _playerData.Dirty(connection);
            }
        }
        
        /// <summary>
        /// Does nothing for a null argument or a connection already present, so a repeated add
        /// neither throws nor announces the player again. The order matters: the entry is stored
        /// first, then announced to all observers except the server, and only then does the
        /// newcomer get one targeted message for each earlier player.
        /// </summary>
        public void AddPlayerData(NetworkConnection connection, GamePlayerData data, TeamType teamType)
        {
            // Проверяем входные параметры
            if (connection == null || data == null)
            {
                return;
            }

            // Проверяем, не добавлен ли этот клиент уже
            if (_playerData.ContainsKey(connection))
            {
                return; // Клиент уже существует
            }
            
            // Добавляем данные и команду
            _playerData.Add(connection, data);
            _playerTeams.Add(connection, teamType);
            Observer_OnPlayerAdded(connection, data, teamType);
            SendExistingPlayersToNewPlayer(connection);
        }

        public GamePlayerData GetPlayerData(NetworkConnection connection)
        {
            // A missing connection yields the default pair, whose Value is null, so callers must
            // check the result for null.
            return _playerData.FirstOrDefault(x => x.Key == connection).Value;
        }
        
        // RPC для сообщения всем клиентам о новом игроке
        [ObserversRpc(ExcludeServer = true)]
        private void Observer_OnPlayerAdded(NetworkConnection connection, GamePlayerData data, TeamType teamType)
        {
            // Runs on observing clients but not on the server; if InterfaceManager is missing,
            // each of the two interface steps logs its own error instead of ending the RPC.
            Debug.Log($"Observer_OnPlayerAdded: Connection={connection.ClientId}, Name={data.Name}, Team={teamType}");
            if (InterfaceManager.Instance != null)
            {
                InterfaceManager.Instance.PlayerView.SpawnPlayerView(connection, data.IndexCharacter, teamType);
            }
            else
            {
                Debug.LogError("InterfaceManager.Instance равен null!");
            }
    
            if (InterfaceManager.Instance != null)
            {
                InterfaceManager.Instance.PlayerList.SpawnPlayerInfoTab(connection, data, teamType); 
            }
            else
            {
                Debug.LogError("InterfaceManager.Instance равен null для PlayerList!");
            }
        }
        
        [Server]
        private void SendExistingPlayersToNewPlayer(NetworkConnection newPlayerConnection)
        {
            foreach (var player in _playerData)
            {
                // The newcomer's own entry is left to Observer_OnPlayerAdded, so only the other
                // players are sent here.
                if (player.Key != newPlayerConnection)
                {
                    var team = GetPlayerTeam(player.Key);
                    Observer_SendExistingPlayerToNewPlayer(newPlayerConnection, player.Key, player.Value, team);
                }
            }
        }

        [Server]
        private TeamType GetPlayerTeam(NetworkConnection connection)
        {
            if (_playerTeams.TryGetValue(connection, out var team))
            {
                return team;
            }
            else
            {
                // Fallback for a connection that has player data but no team entry.
                return TeamType.None;
            }
        }

        // RPC для отправки уже существующего игрока новому клиенту
        [TargetRpc]
        private void Observer_SendExistingPlayerToNewPlayer(NetworkConnection targetConnection, NetworkConnection existingPlayerConnection, GamePlayerData data, TeamType teamType)
        {
            // As a target RPC this runs only on targetConnection, the newcomer, while the other
            // parameters describe the earlier player.
            if (InterfaceManager.Instance != null)
            {
                // Отправляем данные о существующем игроке новому клиенту
                InterfaceManager.Instance.PlayerView.SpawnPlayerView(existingPlayerConnection, data.IndexCharacter, teamType);
            }
            if (InterfaceManager.Instance != null)
            {
                InterfaceManager.Instance.PlayerList.SpawnPlayerInfoTab(existingPlayerConnection, data, teamType); 
            }
        }

        [Server]
        public void RemovePlayerData(NetworkConnection connection)
        {
            if (connection == null)
            {
                Debug.LogError("Connection is null");
                return;
            }

            // Only a known connection is removed and announced; an unknown one is ignored without
            // a log, unlike a null one.
            if (_playerData.ContainsKey(connection))
            {
                _playerData.Remove(connection);
                _playerTeams.Remove(connection);
                Observer_OnPlayerRemoved(connection);
                UpdateTeamCounts();
            }
        }
        
        [ObserversRpc(ExcludeServer = true)]
        private void Observer_OnPlayerRemoved(NetworkConnection connection)
        {
            var instance = InterfaceManager.Instance;
            if (instance != null)
            {
                instance.PlayerView.DespawnPlayerView(connection);
                instance.PlayerList.DespawnPlayerInfoTab(connection);
            }
        }

        [Server]
        public void ChangeIndexCharacter(NetworkConnection connection, int index)
        {
            // Unknown connections are ignored. The new index is written into the shared object and
            // also sent by RPC, which updates both the view and the list entry.
            if (_playerData.TryGetValue(connection, out var data))
            {
                data.IndexCharacter = index;
                _playerData.Dirty(connection);
                Observer_OnIndexCharacterChange(connection, index);
            }
        }
        
        [Client, ServerRpc(RequireOwnership = false)]
        private void Server_ModifyData(NetworkConnection connection, int index) => ModifyData(connection, index);

        [Server]
        public void ChangePlayerTeam(NetworkConnection connection, TeamType newTeamType)
        {
            // Each of the three guards logs and returns before any change, so a rejected request
            // leaves both dictionaries untouched.
            if (connection == null)
            {
                Debug.LogError("Connection is null in ChangePlayerTeam");
                return;
            }

            if (!_playerData.ContainsKey(connection))
            {
                Debug.LogError($"Player data not found for connection {connection.ClientId}");
                return;
            }

            if (!_playerTeams.ContainsKey(connection))
            {
                Debug.LogError($"Player team not found for connection {connection.ClientId}");
                return;
            }

            _playerTeams[connection] = newTeamType;
            _playerTeams.Dirty(connection);

            Observer_OnPlayerTeamChanged(connection, newTeamType);
        }
        
        [Client, ServerRpc(RequireOwnership = false)]
        public void RequestTeamChange(NetworkConnection connection, TeamType newTeamType, NetworkConnection sender = null)
        {
            // FishNet fills sender with the calling client's connection, so a client can change
            // only its own team; a request that names another connection is dropped.
            if (connection != sender) return;
            ChangePlayerTeam(connection, newTeamType);
        }

        [Server]
        public void AddScore(NetworkConnection connection)
        {
            if (_playerData.TryGetValue(connection, out var data))
            {
                // Example: a stored score of 4 becomes 5, and 5 is both written to the data and
                // broadcast.
                var newScore = data.Score + 1;
                data.Score = newScore;
                // Dirty is needed because the object was changed in place, which the dictionary
                // does not detect by itself.
                _playerData.Dirty(connection);

                Observer_OnScoreChange(connection, newScore);
            }
        }
        
        [Server]
        public void OnMapTypeChanged()
        {
            // Resets every player's score to 0 and tells clients to show 0 for each of them.
            foreach (var playerData in _playerData)
            {
                if (_playerData.TryGetValue(playerData.Key, out var data))
                {
                    data.Score = 0;
                    _playerData.Dirty(playerData.Key);
                    Observer_OnScoreChange(playerData.Key, 0);
                }
            }
        }
        
        [ObserversRpc(ExcludeServer = true)]
        private void Observer_OnScoreChange(NetworkConnection connection, int score)
        {
            var instance = InterfaceManager.Instance;
            if (instance != null)
            {
                instance.PlayerList.SetScore(connection, score);
            }
        }
        
        [ObserversRpc(ExcludeServer = true)]
        public void Observer_OnPlayerDeath(NetworkConnection connection, bool isDead)
        {
            // Clients get the death state through this RPC; the server or a host can call
            // OnPlayerDeath directly.
            OnPlayerDeath(connection, isDead);
        }

        public void OnPlayerDeath(NetworkConnection connection, bool isDead)
        {
            var instance = InterfaceManager.Instance;
            if (instance != null)
            {
                // A dead player's preview gets ColorDead and a living one gets ColorAlive, both
                // taken from the shared constants.
                var color = isDead ? GeneralFunc.Instance.Const.ColorDead : GeneralFunc.Instance.Const.ColorAlive;
                instance.PlayerView.ChangeColorPreview(connection, color);
            }
        }

        [ObserversRpc]
        private void Observer_OnIndexCharacterChange(NetworkConnection connection, int index)
        {
            // Without ExcludeServer this also runs on a host, so the host's own interface is
            // updated too.
            if (InterfaceManager.Instance != null)
            {
                InterfaceManager.Instance.PlayerView.ChangeIndexCharacter(connection, index);
                InterfaceManager.Instance.PlayerList.ChangeIndexCharacter(connection, index);
            }
            else
            {
                Debug.LogWarning("InterfaceManager.Instance равен null для PlayerView!");
            }
        }
        
        [ObserversRpc(ExcludeServer = true, RunLocally = true)]
        private void Observer_OnPlayerTeamChanged(NetworkConnection connection, TeamType newTeamType)
        {
            // RunLocally makes the calling side run this body as well. For the local client's own
            // player, the view and the list are only told that the team changed.
            if (connection == InstanceFinder.ClientManager.Connection)
            {
                // Мой игрок — только UI
                InterfaceManager.Instance.PlayerView.OnPlayerTeamChanged(connection);
                InterfaceManager.Instance.PlayerList.OnPlayerTeamChanged(connection);
            }
            else
            {
                var instance = InterfaceManager.Instance;
                // On a server instance the rebuild below is skipped, so only pure clients despawn
                // and respawn another player's view and tab.
                if (IsServerInitialized) return;
                if (instance != null)
                {
                    // The view and tab are rebuilt rather than edited: they keep the synced
                    // character index and take the new team.
                    if (_playerData.TryGetValue(connection, out var data))
                    {
                        instance.PlayerView.DespawnPlayerView(connection);
                        instance.PlayerList.DespawnPlayerInfoTab(connection); 
                        instance.PlayerView.SpawnPlayerView(connection, data.IndexCharacter, newTeamType);
                        instance.PlayerList.SpawnPlayerInfoTab(connection, data, newTeamType);
                    }
                    UpdateTeamCounts();
                }
                else
                {
                    Debug.LogWarning("InterfaceManager.Instance равен null в Observer_OnPlayerTeamChanged!");
                }
            }
        }
        
        public Dictionary<TeamType, int> GetAllTeamCounts()
        {
            var counts = new Dictionary<TeamType, int>();
            // Every enum value is first set to 0, so the increment below never meets a missing key
            // and teams with no players still appear. Example: teams A, A, B give A=2, B=1 and 0
            // for every other value.
            foreach (TeamType team in System.Enum.GetValues(typeof(TeamType)))
            {
                counts[team] = 0;
            }
            foreach (var pair in _playerTeams)
            {
                counts[pair.Value]++;
            }
            return counts;
        }

        [Server]
        public void UpdateTeamCounts()
        {
            GetAllTeamCounts();
        }

        [Client, ServerRpc(RequireOwnership = false)]
        public void RequestPlayerScore(NetworkConnection connection)
        {
            // Any client may ask about any connection. The reply goes to that connection, and the
            // score is 0 when it has no data.
            if (_playerData.TryGetValue(connection, out var data))
            {
                Observer_OnPlayerScoreReceived(connection, data.Score);
            }
            else
            {
                Debug.LogWarning($"Player data not found for connection {connection.ClientId}");
                Observer_OnPlayerScoreReceived(connection, 0);
            }
        }
        
        [TargetRpc]
        private void Observer_OnPlayerScoreReceived(NetworkConnection connection, int score)
        {
            // Both InterfaceManager and its PlayerRank must exist, or the received score is
            // dropped.
            if (InterfaceManager.Instance != null && InterfaceManager.Instance.PlayerRank != null)
            {
                InterfaceManager.Instance.PlayerRank.OnPlayerScoreReceived(score);
            }
        }

        [Client]
        public void RequestCurrentPlayerScore()
        {
            // Asks about the local client's own connection and logs a warning when the client
            // manager or the connection is not available yet.
            if (InstanceFinder.ClientManager != null && InstanceFinder.ClientManager.Connection != null)
            {
                RequestPlayerScore(InstanceFinder.ClientManager.Connection);
            }
            else
            {
                Debug.LogWarning("Client connection is null, cannot request player score");
            }
        }
    }
}
