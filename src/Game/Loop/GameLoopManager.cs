/*
 * Picks which prefab map is active for a match and keeps that choice in step between the server
 * and clients. On start the server reads the map and match type from launch arguments into two
 * synchronized values. Their change callbacks switch on the one serialized map entry matching both
 * values. Server-only methods run the vote-to-next-map cycle: end the current mode, switch maps,
 * notify listeners on server and clients, and restart the preparation timer. Other code reaches
 * the current map's spawn points and doors through the shared static instance.
 */
using System;
using FishNet.Managing.Object;
using FishNet.Object;
using General;
using General.Interface;
using MasterServerToolkit.MasterServer;
using MasterServerToolkit.Networking;
using UnityEngine;

namespace Game.Loop
{
    public class GameLoopManager : NetworkBehaviour
    {
        /// <summary>
        /// Set in Awake, so the most recently awakened instance wins.
        /// </summary>
        public static GameLoopManager Instance;
        /// <summary>
        /// One selectable map: a scene object tied to a map type and match type pair, plus its
        /// spawn and mode data.
        /// </summary>
        [Serializable]
        public class MapList
        {
            [SerializeField] private MatchMapType _mapType;
            [SerializeField] private MatchType _matchTypeInfo;
            [SerializeField] private GameObject _map;
            [SerializeField] private LocationCollector _locationSpawnPoints;
            public MatchMapType Type => _mapType;
            public MatchType MatchTypeInfo => _matchTypeInfo;
            public GameObject Map => _map;
            public LocationCollector Location => _locationSpawnPoints;
        }

         /// <summary>
         /// Filled in the inspector; lookups return the first entry whose map type and match type
         /// both match.
         /// </summary>
         [SerializeField] private MapList[] _mapList;
        
        
        /// <summary>
        /// Written by the server; the change callbacks registered in Awake turn the matching map on
        /// wherever they run.
        /// </summary>
        public readonly FishNet.Object.Synchronizing.SyncVar<MatchMapType> _mapType = new();
        public readonly FishNet.Object.Synchronizing.SyncVar<MatchType> _matchType = new();
        
        private CustomPropertyReader _customPropertyReader;
        
        public event Action OnMapTypeChangedEvent;
        
        public override void Awake()
        {
            // Subscribing here, before networking starts, means the first values the server sets
            // still reach the callbacks.
            Instance = this;
            _mapType.OnChange += OnMapTypeChanged;
            _matchType.OnChange += OnMatchTypeChanged;
        }
        
        private void OnDestroy()
        {
            _mapType.OnChange -= OnMapTypeChanged;
            _matchType.OnChange -= OnMatchTypeChanged;
        }


        public override void OnStartServer()
        {
            _customPropertyReader =
                new CustomPropertyReader(FindObjectOfType<RoomServerManager>());
            // Reading the room arguments and starting the preparation timer is delayed by one
            // second.
            MstTimer.WaitForSeconds(seconds: 1, () =>
            {
                GetPropertyFromCommand();
                MapList map = GetCurrentMap();
                if (map != null && map.Location.ModesManager != null)
                {
                    GameLoop_Timer.Instance.OnMapSwitch(map.Location.ModesManager.TimePrepare);
                }
                else
                {
                    Debug.LogError("Map not found");
                }
                
            });
        }
        
        //client
        public override void OnStartClient()
        {
            // Covers clients that join after the map was set, where a value may already be present
            // with no change to react to.
            if (_mapType.Value != MatchMapType.None)
            {
                EnableMap(_mapType.Value, _matchType.Value);
            }
        }

       [Server]
        public void ShowVoteMap()
        {
             MatchViewVoteManager.Instance.Show();
            Observer_ShowPlayerRank(true);
        }
        
        [ObserversRpc]
        public void Observer_ShowPlayerRank(bool enable)
        {
            if (enable)
            {
                InterfaceManager.Instance.PlayerRank.OpenPanelInGame();
            }
            else
            {
                InterfaceManager.Instance.PlayerRank.ClosePanelInGame();
            }
        }
        
        [Server]
        public void HideVoteMap(MatchMapType winnerMap)
        {
            // The old map's mode manager must be ended before ChangeMap, because GetCurrentMap
            // reads the synchronized values and would return the new map afterwards.
            MapList currentMap = GetCurrentMap();
            ModesManager_Base modesManager = currentMap?.Location.ModesManager;
            if (modesManager != null)
            {
                modesManager.EndGame();
            }
            else
            {
                Debug.LogError("ModesManager is null");
            }
            // Only the map changes; the match type is kept, so the winner must have an entry for
            // that match type or GetCurrentMap returns null.
            ChangeMap(winnerMap , _matchType.Value);

            MatchViewVoteManager.Instance.Hide();
            Observer_ShowPlayerRank(false);
            OnMapChanged();
            
            // Looked up again after the change, so the preparation timer uses the new map's
            // TimePrepare.
            MapList mapList = GetCurrentMap();
            ModesManager_Base modesManager2 = mapList?.Location.ModesManager;
            if (modesManager2 != null)
            {
                GameLoop_Timer.Instance.OnMapSwitch(modesManager2.TimePrepare);
            }
            else
            {
                Debug.LogError("ModesManager is null");
            }
            
          
        }
        
         [Server]
        public void OnRoundEnd()
        {
            MapList map = GetCurrentMap();
            ModesManager_Base modesManager = map?.Location.ModesManager;
            if (modesManager != null)
            {
                GameLoop_Timer.Instance.EndRound();
                GameLoop_Timer.Instance.OnMapSwitch(modesManager.TimePrepare);
            }
            else
            {
                Debug.LogError("ModesManager is null");
            }
           
        }

        [Server]
        public void OnMapChanged()
        {
            GameDataManager.Instance.OnMapTypeChanged();
            OnMapTypeChangedEvent?.Invoke();
            // The server has already run the handlers above, so the RPC excludes it and a host
            // does not run them twice.
            Observer_OnMapTypeChanged();
        }

        [ObserversRpc(ExcludeServer = true)]
        private void Observer_OnMapTypeChanged()
        {
            GameDataManager.Instance.OnMapTypeChanged();
            OnMapTypeChangedEvent?.Invoke();
        }
        
        private void GetPropertyFromCommand()
        {
            // Missing arguments fall back to the text of None, which parses to None.
            var mapNameString = _customPropertyReader.GetEnum<MatchMapType>(Mst.Args.Names.MapName, MatchMapType.None.ToString());
            var matchTypeString = _customPropertyReader.GetEnum<MatchType>(Mst.Args.Names.MatchType, MatchType.None.ToString());
            if (Enum.TryParse(mapNameString, out MatchMapType mapNameEnum))
            {
                // Setting the map type first fires its callback while the match type still holds
                // its old value. The second assignment below fires EnableMap again with both new
                // values, which settles the final active map.
                _mapType.Value = mapNameEnum;
            }
            else
            {
                _mapType.Value = MatchMapType.None;
            }


            if (Enum.TryParse(matchTypeString, out MatchType matchTypeEnum))
            {
                _matchType.Value = matchTypeEnum;
            }
            else
            {
                _matchType.Value = MatchType.None;
            }
            
        }
        
        private void OnMapTypeChanged(MatchMapType prevValue, MatchMapType newValue, bool asServer)
        {
            Debug.Log($"Map type changed from {prevValue} to {newValue} (asServer: {asServer})");
            // None never changes the active map, so clearing a value leaves the current map
            // visible.
            if (newValue != MatchMapType.None)
            {
                EnableMap(newValue, _matchType.Value);
            }
        }

        private void OnMatchTypeChanged(MatchType prevValue, MatchType newValue, bool asServer)
        {
            Debug.Log($"Match type changed from {prevValue} to {newValue} (asServer: {asServer})");
            if (newValue != MatchType.None)
            {
                EnableMap(_mapType.Value, newValue);
            }
        }

        /// <summary>
        /// Activates every entry matching both values and deactivates all others; if nothing
        /// matches, every map is turned off.
        /// </summary>
        private void EnableMap(MatchMapType mapType, MatchType matchType)
        {
            foreach (var map in _mapList)
            {
                if (map.Map != null)
                {
                    bool isActive = map.Type == mapType && map.MatchTypeInfo == matchType;
                    map.Map.SetActive(isActive);
                }
                else
                {
                    Debug.LogWarning($"Map GameObject is null for map type: {map.Type}");
                }
            }
        }

        // Public methods for map management
        public void ChangeMap(MatchMapType mapType, MatchType matchType)
        {
            _mapType.Value = mapType;
            _matchType.Value = matchType;
        }

        public MapList GetCurrentMap()
        {
            // Returns null when no entry matches, for example while either value is still None.
            return Array.Find(_mapList, m => m.Type == _mapType.Value && m.MatchTypeInfo == _matchType.Value);
        }

        /// <summary>
        /// Falls back to Vector3.zero after logging an error when either the map or the team's
        /// spawn point cannot be found.
        /// </summary>
        public Vector3 GetSpawnPoint(TeamType teamType)
        {
            MapList currentMap = GetCurrentMap();
            if (currentMap != null && currentMap.Location != null)
            {
                Transform spawnPoint = currentMap.Location.GetSpawnPoint(teamType);
                if (spawnPoint != null)
                {
                  return spawnPoint.position;
                }
                else
                {
                    Debug.LogError($"Spawn point not found for map: {currentMap.Type} {teamType}");
                }
            }
            else
            {
                Debug.LogError($"Spawn point not found for map: {_mapType.Value} {_matchType.Value}");
            }
            return Vector3.zero;
        }

        public MapList[] GetMapList()
        {
            // Returns the serialized array itself, so changes made by callers affect this
            // manager's lookups.
            return _mapList;
        }
        
        public MatchType GetMatchType()
        {
            return _matchType.Value;
        }
        
        /// <summary>
        /// open the door in current map
        /// </summary>
        public void OpenDoor()
        {
            MapList currentMap = GetCurrentMap();
            if (currentMap != null)
            {
                // Does nothing when no entry matches the current values.
                currentMap.Location.OpenDoor();
            }
        }
        /// <summary>
        /// close the door in current map
        /// </summary>
        public void CloseDoor()
        {
            MapList currentMap = GetCurrentMap();
            if (currentMap != null)
            {
                currentMap.Location.CloseDoor();
            }
        }
    }

    /// <summary>
    /// Plain serializable set of timer durations, one per phase or mode. Each field defaults to
    /// zero when not passed to the constructor.
    /// </summary>
    [Serializable]
    public struct TimerData
    {
        public  float TimePrepare;
        public  float TimeFree;
        public  float TimeKingOfTheHillBlue;
        public  float TimeKingOfTheHillYellow;
        public  float TimeMultiCapture;

        public TimerData(float timerPrepare = 0f, float timerFree = 0f, float timerKingOfTheHillBlue = 0f,
            float timerKingOfTheHillYellow = 0f, float timerMultiCapture = 0f)
        {
            TimePrepare = timerPrepare;
            TimeFree = timerFree;
            TimeKingOfTheHillBlue = timerKingOfTheHillBlue;
            TimeKingOfTheHillYellow = timerKingOfTheHillYellow;
            TimeMultiCapture = timerMultiCapture;
        }
    }
}
