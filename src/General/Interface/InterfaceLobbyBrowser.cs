/*
 * Lists matchmaker games as room buttons under a parent transform, polling every half second while
 * the panel is enabled and reconciling each result against the buttons already shown. Each poll
 * sorts games by online players, destroys buttons for vanished games, updates matching ones and
 * instantiates new ones, then orders children to match. A client scene load wipes every button;
 * OnStartConnectToLobby raises OnNeedStartLoadEvent and OnClickRegion sets IsSwitchRegion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MasterServerToolkit.MasterServer;
using UnityEngine;

namespace General.Interface
{
    public class InterfaceLobbyBrowser : Interface_Base
    {
        [SerializeField] GameObject _prefabButtonRoom; // Префаб кнопки сервера
        [SerializeField] Transform _parentSetNewRoom; // Родительский объект для кнопок
        List<RoomCollector> _listRoom = new List<RoomCollector>();
        public bool IsSwitchRegion;
        public event System.Action OnNeedStartLoadEvent;

        private void OnEnable()
        {
            // Subscribing on enable and unsubscribing on disable keeps the handler attached only
            // while this component is enabled.
            InterfaceManager.Instance.OnClientSceneLoadedEvent += OnClientSceneLoaded;
        }

        private void OnDisable()
        {
            InterfaceManager.Instance.OnClientSceneLoadedEvent -= OnClientSceneLoaded;
        }

        private void OnClientSceneLoaded()
        {
            foreach (var room in _listRoom)
            {
                if (room != null)
                {
                    Destroy(room.gameObject);
                }
            }

            // Clearing after destroying makes later polls rebuild every button from scratch.
            _listRoom.Clear();
        }

        private void Awake()
        {
            // Starts the panel in its disabled state, so polling begins only after Enable.
            Disable();
        }

        // Метод вызывается при включении панели
        public override void Enable()
        {
            base.Enable();
            // Cancelling first prevents a second repeating schedule when Enable runs twice, which
            // would double the request rate.
            CancelInvoke(nameof(FindGames));
            InvokeRepeating(nameof(FindGames), 0f, 0.5f); // Частые обновления
        }

        // Метод вызывается при выключении панели
        public override void Disable()
        {
            base.Disable();
            CancelInvoke(nameof(FindGames));
        }

        // Метод поиска доступных серверов
        public void FindGames()
        {
            // The matchmaker answers asynchronously, so the list is rebuilt in the callback, not
            // when FindGames returns.
            Mst.Client.Matchmaker.FindGames(games =>
            {
                UpdateGamesList(games);
            });
        }

        // Метод обновления списка доступных серверов
        private void UpdateGamesList(IEnumerable<GameInfoPacket> games)
        {
            var gameList = new List<GameInfoPacket>(games);
            // Descending by OnlinePlayers, e.g. games with 3, 10 and 0 players are shown as 10, 3,
            // 0.
            gameList.Sort((a, b) => b.OnlinePlayers.CompareTo(a.OnlinePlayers));

            // Создаем словарь для быстрого поиска существующих серверов
            Dictionary<int, RoomCollector> existingRooms = new Dictionary<int, RoomCollector>();
            // Indexes shown buttons by game Id; buttons with a null GameInfo are skipped, so they
            // are neither updated nor removed below.
            foreach (var room in _listRoom)
            {
                if (room != null && room.GameInfo != null)
                {
                    existingRooms[room.GameInfo.Id] = room;
                }
            }

            // Удаляем серверы, которых больше нет
            var roomsToRemove = new List<RoomCollector>();
            // A button is removed when no game in the fresh list shares its Id; each button scans
            // the whole list.
            foreach (var room in _listRoom)
            {
                if (room != null && room.GameInfo != null)
                {
                    bool serverExists = false;
                    foreach (var gameInfo in gameList)
                    {
                        if (gameInfo.Id == room.GameInfo.Id)
                        {
                            serverExists = true;
                            break;
                        }
                    }

                    if (!serverExists)
                    {
                        roomsToRemove.Add(room);
                    }
                }
            }

            foreach (var room in roomsToRemove)
            {
                if (room != null)
                {
                    _listRoom.Remove(room);
                    Destroy(room.gameObject);
                }
            }

            // Обновляем и добавляем серверы
            for (int i = 0; i < gameList.Count; i++)
            {
                // SetSiblingIndex(i) in both branches makes child order follow the sorted list,
                // e.g. the busiest game becomes the first child.
                var gameInfo = gameList[i];

                // existingRooms still holds removed buttons, but their Ids are absent from
                // gameList, so they are never matched here.
                if (existingRooms.TryGetValue(gameInfo.Id, out RoomCollector existingRoom))
                {
                    // Обновляем существующий сервер
                    existingRoom.UpdateGameInfo(gameInfo);
                    // Перемещаем на нужную позицию
                    existingRoom.transform.SetSiblingIndex(i);
                }
                else
                {
                    // Создаем новый сервер
                    GameObject newButtonObject = Instantiate(_prefabButtonRoom, _parentSetNewRoom);
                    if (newButtonObject.TryGetComponent(out RoomCollector room))
                    {
                        room.Init(gameInfo);
                    }
                    _listRoom.Add(room);
                    newButtonObject.transform.SetSiblingIndex(i);
                }
            }
        }

        // Начало подключения к лобби с выбранным серверным регионом
        public void OnStartConnectToLobby()
        {
            HighlightSelectedRegion();
            OnNeedStartLoadEvent?.Invoke();
        }

        // Обработка нажатия на кнопку сервера
        public void OnClickRegion(string region)
        {
            IsSwitchRegion = true;
            HighlightSelectedRegion();
        }

        // Подсветка выбранной кнопки сервера
        private void HighlightSelectedRegion()
        {
        }
    }
}
