/*
 * Collects match settings on a create-room panel and hands them to the Master Server Toolkit
 * matchmaker. Init spawns one selectable view for each match type and each map from
 * InterfaceManager's lists, and wires up the player-count buttons. Clicks on these views fill the
 * shared MatchInfo object, and the name field writes its text straight into MatchInfo.Name. The
 * name field and create button listeners are attached in OnEnable and dropped in OnDisable, so
 * they exist only while the panel is active. Create fills in a random name if none is set, checks
 * the type, map and player count, then sends them as room options.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MasterServerToolkit.Bridges;
using MasterServerToolkit.MasterServer;
using UnityEngine.Events;

namespace General.Interface
{
    public class Interface_CreateMatch : Interface_Base 
    {
        [SerializeField] private InputField _inputFieldNameRoom;
        
        [SerializeField] private Transform _parentMatchType;
        [SerializeField] private Transform _parentMatchMap;

        [SerializeField] private Button _buttonCreateMatch;

        [SerializeField] private Button[] _buttonsCountPlayer;
        
        [SerializeField] private MatchViewInfo _prefabMatchType;
        
        /// <summary>
        /// Views spawned under _parentMatchType; OnClickButton walks this list to clear the
        /// outlines of the type group.
        /// </summary>
        private List<MatchViewInfo> _matchSpawnedType = new List<MatchViewInfo>();
        /// <summary>
        /// Views spawned under any other parent; OnClickButton walks this list to clear the
        /// outlines of the map group.
        /// </summary>
        private List<MatchViewInfo> _matchSpawnedMap = new List<MatchViewInfo>();
        
        /// <summary>
        /// Holds the current selections: each click handler overwrites one field, and the create
        /// handler reads them all.
        /// </summary>
        public Match MatchInfo = new Match();
        
        private void Awake()
        {
            // Hides the panel through the base class, so it stays hidden until something enables
            // it.
            Disable();
        }

        /// <summary>
        /// Random.Range with int arguments excludes the upper bound, so the suffix is always four
        /// digits from 1000 to 9999, e.g. "Room_4821". The Russian prefix is used only when the YG2
        /// language is "ru".
        /// </summary>
        private string GenerateRandomRoomName()
        {
            // Range сделал 4_10, чтоб можно было потом сгенерировать большие имена типо: +-10 000 комнат
            return YG.YG2.lang == "ru"
                ? $"Комната_{UnityEngine.Random.Range(1000, 10000)}"
                : $"Room_{UnityEngine.Random.Range(1000, 10000)}";
        }
        
        public void Init()
        {
            // Both groups use the same prefab; SpawnButtons decides which list to fill by the
            // parent it is given.
            SpawnButtons(_parentMatchType, InterfaceManager.Instance.MatchTypes.Types);
            SpawnButtons(_parentMatchMap, InterfaceManager.Instance.MatchMaps.Types);
            
            for (int i = 0; i < _buttonsCountPlayer.Length; i++)
            {
                ButtonCountPlayer buttonCountPlayer = _buttonsCountPlayer[i].GetComponent<ButtonCountPlayer>();
                // The caps grow by two per button: i = 0 gives (3+0)*2 = 6, i = 1 gives 8 and i =
                // 2 gives 10.
                buttonCountPlayer.SetCountPlayerMax((3 +i)*2);
                buttonCountPlayer.OnClickEvent += OnClickButtonCountPlayer;
            }
        }
        
        private void OnEnable()
        {
            // RemoveAllListeners in OnDisable pairs with these calls, so enabling the panel again
            // does not stack duplicate handlers.
            _inputFieldNameRoom.onValueChanged.AddListener(OnInputFieldNameRoom);
            _buttonCreateMatch.onClick.AddListener(OnClickButtonCreateMatch);
        }
        
        private void OnDisable()
        {
            _inputFieldNameRoom.onValueChanged.RemoveAllListeners();
            _buttonCreateMatch.onClick.RemoveAllListeners();

            for (int i = 0; i < _matchSpawnedType.Count; i++)
            {
                if (_matchSpawnedType[i] == null) continue;
                _matchSpawnedType[i].OnClickEvent -= OnClickButton;
            }

            for (int i = 0; i < _buttonsCountPlayer.Length; i++)
            {
                ButtonCountPlayer buttonCountPlayer = _buttonsCountPlayer[i].GetComponent<ButtonCountPlayer>();
                buttonCountPlayer.OnClickEvent -= OnClickButtonCountPlayer;
            }
        }

        private void OnClickButtonCreateMatch()
        {
            // A null or empty name is not an error: a generated name is stored in MatchInfo and
            // sent with the room.
            if (string.IsNullOrEmpty(MatchInfo.Name))
            {
                MatchInfo.Name = GenerateRandomRoomName();
                Debug.LogWarning("Auto create room name");
            }

            // Each check logs and returns before anything is sent, so no room is requested without
            // a type, a map and a positive player count.
            if (MatchInfo.Type == null || MatchInfo.Type.Type == MatchType.None)
            {
                Debug.LogError("Тип матча не выбран");
                return;
            }
            
            if (MatchInfo.Map == null || MatchInfo.Map.Type == MatchMapType.None)
            {
                Debug.LogError("Карта не выбрана");
                return;
            }
            
            if (MatchInfo.MaxPlayers <= 0)
            {
                Debug.LogError("Количество игроков должно быть больше 0");
                return;
            }

            Debug.Log("Start create match");
            
            MstProperties roomOptions = new MstProperties();
            roomOptions.Add(Mst.Args.Names.RoomMaxConnections, MatchInfo.MaxPlayers);
            roomOptions.Add(Mst.Args.Names.RoomName, MatchInfo.Name);
            // Room password was sent from client side for checking on the [Master] server 
            // and also sent to the requesting client directly to confirm that he knows the password (the [Master] itself does not know it)
            if (!string.IsNullOrEmpty(MatchInfo.Password)) roomOptions.Add(Mst.Args.Names.RoomPassword, MatchInfo.Password);

            // The map and the match type travel as the names of their enum members.
            roomOptions.Add(Mst.Args.Names.MapName, MatchInfo.Map.Type.ToString());
            roomOptions.Add(Mst.Args.Names.MatchType, MatchInfo.Type.Type.ToString());
            
            // The loading panel stays up until something hides it; the callback passed here swaps
            // it for the Faild panel.
            InterfaceManager.Instance.Load.Enable();
            MatchmakingBehaviour.Instance.CreateNewRoom("", roomOptions, () =>
            {
                InterfaceManager.Instance.Faild.Enable();
                InterfaceManager.Instance.Load.Disable();
            });

            // Setting the text raises onValueChanged when the text changes, which resets
            // MatchInfo.Name through OnInputFieldNameRoom. The type, map and player count are
            // kept.
            _inputFieldNameRoom.text = "";
        }
        
        private void OnInputFieldNameRoom(string name) => MatchInfo.Name = name;
        
        private void OnClickButtonCountPlayer(ButtonCountPlayer buttonCountPlayer)
        {
            // Only one count shows as chosen: the clicked button's outline is turned on and every
            // other button's outline is turned off.
            MatchInfo.MaxPlayers = buttonCountPlayer.CountPlayerMax;
            
            for (int i = 0; i < _buttonsCountPlayer.Length; i++)
            {
                ButtonCountPlayer buttonClick = _buttonsCountPlayer[i].GetComponent<ButtonCountPlayer>();

                if (buttonClick == buttonCountPlayer)
                {
                    buttonClick.ImageOutline.enabled = true;
                }
                else
                {
                    buttonClick.ImageOutline.enabled = false;
                }
            }
        }
        
        private void SpawnButtons<T>(Transform parent, List<T> matchInfos) where T : MatchInfo
        {
            for (int i = 0; i < matchInfos.Count; i++)
            {
                T infoMatch = matchInfos[i];

                MatchViewInfo matchViewInfo = Instantiate(_prefabMatchType, parent);

                // A reference comparison with the type parent decides the group; any other parent
                // counts as the map group.
                if (parent == _parentMatchType)
                {
                    _matchSpawnedType.Add(matchViewInfo);
                }
                else
                {
                    _matchSpawnedMap.Add(matchViewInfo);
                }
                
                matchViewInfo.Init(infoMatch);
                matchViewInfo.OnClickEvent += OnClickButton;
            }
        }

        /// <summary>
        /// The as casts route the clicked info. A MatchTypeInfo becomes MatchInfo.Type and clears
        /// the outlines of the type group. A MatchMapInfo becomes MatchInfo.Map and clears the
        /// outlines of the map group. Anything else changes nothing, and the method always returns
        /// true.
        /// </summary>
        private bool OnClickButton(MatchInfo matchInfo)
        {
            MatchTypeInfo matchTypeInfo = matchInfo as MatchTypeInfo;

            if (matchTypeInfo != null)
            {
                MatchInfo.Type = matchTypeInfo;

                for (int i = 0; i < _matchSpawnedType.Count; i++)
                {
                    _matchSpawnedType[i].ImageOutline.enabled = false;
                }
            }
            
            MatchMapInfo matchMapInfo = matchInfo as MatchMapInfo;

            if (matchMapInfo != null)
            {
                MatchInfo.Map = matchMapInfo;

                for (int i = 0; i < _matchSpawnedMap.Count; i++)
                {
                    _matchSpawnedMap[i].ImageOutline.enabled = false;
                }
            }

            return true;
        }
    }
}
