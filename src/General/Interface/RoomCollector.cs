/*
 * Fills one lobby row from a GameInfoPacket and joins that game when its button is pressed. Init
 * must be called first to store the packet and wire the button. UpdateGameInfo refreshes the texts
 * for a changed packet without touching listeners.
 */
using MasterServerToolkit.Bridges;
using MasterServerToolkit.MasterServer;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class RoomCollector : MonoBehaviour
    {
        [SerializeField] private Text _textName;
        [SerializeField] private Text _textNameMap;
        [SerializeField] private Text _textType;
        [SerializeField] private Text _textPlayers;
        [SerializeField] private Button _buttonJoin;
        
        public GameInfoPacket GameInfo { get; private set; }
        
        /// <summary>
        /// OnDisable drops every listener, so re-enabling has to re-add the join handler; it is
        /// skipped before Init because there is no game to join yet.
        /// </summary>
        private void OnEnable()
        {
            if (GameInfo != null) _buttonJoin.onClick.AddListener(OnButtonJoinClick);
        }

        private void OnDisable()
        {
            _buttonJoin.onClick.RemoveAllListeners();
        }
        
        public void Init(GameInfoPacket gameInfo)
        {
            GameInfo = gameInfo;
            _buttonJoin.onClick.AddListener(OnButtonJoinClick);
            
            Set();
        }

        public void UpdateGameInfo(GameInfoPacket gameInfo)
        {
            GameInfo = gameInfo;
            Set();
        }

        private void Set()
        {
            _textName.text = GameInfo.Name;

            // Map and match type are read from the packet properties and fall back to each enum's
            // default value when missing.
            MatchMapType mapName = GameInfo.Properties.AsEnum(Mst.Args.Names.MapName, default(MatchMapType));
            MatchType matchType = GameInfo.Properties.AsEnum(Mst.Args.Names.MatchType, default(MatchType));
            
            // Russian text is used only when the language code is exactly "ru", English otherwise;
            // enum values without a case keep the previous text.
            string lang = YG.YG2.lang;

            switch (mapName)
            {
                case MatchMapType.Terminal:
                    _textNameMap.text = lang == "ru" ? "Терминал" : "Terminal";
                    break;
                case MatchMapType.Building:
                    _textNameMap.text = lang == "ru" ? "Стройка" : "Building";
                    break;
                case MatchMapType.Trampolines:
                    _textNameMap.text = lang == "ru" ? "Трамплины" : "Trampolines";
                    break;
            }
            
            switch (matchType)
            {
                case MatchType.Free:
                    _textType.text = lang == "ru" ? "Свободный режим" : "Free";
                    break;
                case MatchType.FlagCapture:
                    _textType.text = lang == "ru" ? "Захват флага" : "Flag Capture";
                    break;
                case MatchType.KingOfTheHill:
                    _textType.text = lang == "ru" ? "Царь горы" : "King of the Hill";
                    break;
                case MatchType.PointCapture:
                    _textType.text = lang == "ru" ? "Захват точек" : "Point Capture";
                    break;
            }
            
            // Shows online players over maximum, e.g. 3/8.
            _textPlayers.text = $"{GameInfo.OnlinePlayers}/{GameInfo.MaxPlayers}";
        }


        
        /// <summary>
        /// The interface unsubscribes before the match is started, and the loading screen is shown
        /// afterwards.
        /// </summary>
        private void OnButtonJoinClick()
        {
            InterfaceManager.Instance.Unsubscribe();
            
            MatchmakingBehaviour.Instance.StartMatch(GameInfo);
            
            InterfaceManager.Instance.Load.Enable();
        }
    }
}
