/*
 * Builds the whole client interface in code and wires it together by setting private fields by
 * name. Build first creates the shared GeneralFunc, ObjectPool and master server objects, then a
 * kept root carrying InterfaceManager, moves everything under that root and fills their fields
 * through Set. Each panel builder returns its component. Two of them also hand back objects
 * through out parameters: the start screen's empty rank slot and the HUD's PlayerViewManager.
 * Later builders or the manager need these, so StartPanel has to run before PlayerRank.
 * InterfaceManager is filled last with every panel, the Matchmaker receives that manager, and the
 * hero list stays empty until Heroes.Fill runs on it.
 */
using System.Collections.Generic;
using DamageNumbersPro;
using General;
using General.Interface;
using MasterServerToolkit.Bridges;
using MasterServerToolkit.MasterServer;
using Online.Boot;
using Online.Game.Chat;
using Stubs;
using UnityEngine;
using UnityEngine.UI;
using static Start.UiBuilder;

namespace Start
{
    /// <summary>
    /// The "Client" scene as the Inspector set it: one root kept across scene loads holding the
    /// shared config, the pool, the master server behaviours, the matchmaker and every panel of
    /// the interface.
    /// </summary>
    public static class ClientScene
    {
        /// <summary>
        /// Order matters here: the helper objects exist before the root, are parented to it only
        /// once it exists, and InterfaceManager and Matchmaker are filled only after every panel is
        /// built, because their fields take the finished panels.
        /// </summary>
        public static void Build()
        {
            // Leaving a room loads "Client" again: the kept root is still there, so nothing is added.
            if (DontDestroyOnLoad.Instance != null)
            {
                // Returning early keeps every object below single: a second set of panels would
                // sit beside the kept one.
                return;
            }

            // Created before the root, so their Awake runs before the interface reads them.
            var generalFunc = new GameObject("GeneralFunc").AddComponent<GeneralFunc>();
            // The pool is created here but configured further down, after the match lists exist,
            // by the Set call that caps its size.
            var pool = new GameObject("ObjectPool").AddComponent<ObjectPool>();
            var master = new GameObject("MasterServer");
            master.AddComponent<ClientToMasterConnector>();
            master.AddComponent<AuthBehaviour>();
            master.AddComponent<MatchmakingBehaviour>();

            // Node with a null parent gives a scene-root object, and the DontDestroyOnLoad
            // component added to it is what the check at the top looks for through
            // DontDestroyOnLoad.Instance.
            GameObject root = Node("Interface", null);
            root.AddComponent<DontDestroyOnLoad>();
            var manager = root.AddComponent<InterfaceManager>();
            var matchmaker = new GameObject("Matchmaker").AddComponent<Matchmaker>();

            // Passing false keeps each child's local position, rotation and scale as they were,
            // rather than adjusting them to hold the world position.
            generalFunc.transform.SetParent(root.transform, false);
            pool.transform.SetParent(root.transform, false);
            master.transform.SetParent(root.transform, false);
            matchmaker.transform.SetParent(root.transform, false);

            // Each entry pairs an enum value with its English and Russian names and a sprite; the
            // list order, two modes here and three maps below, is the order the lists hold.
            var types = Set(new MatchTypeInfos(), ("_types", new List<MatchTypeInfo>
            {
                MatchOption(new MatchTypeInfo(), MatchType.KingOfTheHill, "King of the Hill", "Царь горы"),
                MatchOption(new MatchTypeInfo(), MatchType.PointCapture, "Point Capture", "Захват точек"),
            }));
            // This one MatchMapInfos object is stored both as InterfaceManager's MatchMaps and
            // inside GeneralFunc's constants, so both read the same list.
            var maps = Set(new MatchMapInfos(), ("_types", new List<MatchMapInfo>
            {
                MatchOption(new MatchMapInfo(), MatchMapType.Terminal, "Terminal", "Терминал"),
                MatchOption(new MatchMapInfo(), MatchMapType.Building, "Building", "Стройка"),
                MatchOption(new MatchMapInfo(), MatchMapType.Trampolines, "Trampolines", "Трамплины"),
            }));

            // The heroes, with their weapon prefabs, are added by the room scene (Heroes.Fill).
            var heroes = Set(new GeneralFunc.HeroInfo(), ("_configs", new List<HeroConfig>()));
            // GeneralFunc gets the constants and the still-empty hero list; Heroes.Fill later
            // finds Count 0 in this list and adds the three heroes once.
            Set(generalFunc, ("_constants", Constants(maps)), ("_hero", heroes));
            // Caps the object pool at 100.
            Set(pool, ("_poolSizeMax", 100));

            Transform parent = root.transform;
            // rankOnStart is the empty Rank node inside the start panel; PlayerRank puts the
            // start-screen copy of the rank widgets there, so this call must come before that one.
            var start = StartPanel(parent, out Transform rankOnStart);
            var setting = SettingPanel(parent);
            var lobby = LobbyPanel(parent);
            var createMatch = CreateMatchPanel(parent);
            var load = LoadPanel(parent);
            var faild = FaildPanel(parent);
            var choseTeam = ChoseTeamPanel(parent);
            var character = CharacterPanel(parent);
            // The PlayerViewManager is built inside the HUD panel but is handed to
            // InterfaceManager on its own as PlayerView.
            var mainGame = MainGamePanel(parent, out PlayerViewManager playerView);
            var scopeOverlay = ScopeOverlayPanel(parent);
            var playerList = PlayerListPanel(parent);
            var playerHover = PlayerHoverPanel(parent);
            var infoKill = InfoKillPanel(parent);
            var mobileInput = MobileInputPanel(parent);
            var quit = QuitPanel(parent);
            // Built last among the panels because it needs rankOnStart from the start panel.
            var playerRank = PlayerRank(parent, rankOnStart);

            // These keys carry no underscore, unlike the other components' fields, and name
            // InterfaceManager's members as written; the nineteen pairs are the seventeen
            // interface objects built above plus the two match lists.
            Set(manager,
                ("Lobby", lobby), ("Load", load), ("Character", character), ("MainGame", mainGame),
                ("ScopeOverlay", scopeOverlay), ("Start", start), ("Setting", setting), ("CreateMatch", createMatch),
                ("Faild", faild), ("ChoseTeam", choseTeam), ("PlayerList", playerList), ("PlayerView", playerView),
                ("PlayerHover", playerHover), ("InfoKill", infoKill), ("MobileInput", mobileInput), ("Quit", quit),
                ("PlayerRank", playerRank), ("MatchTypes", types), ("MatchMaps", maps));

            // _sceneBoot names this same scene, the one loaded again on leaving a room, which the
            // early return at the top of Build handles.
            Set(matchmaker, ("_sceneBoot", "Client"), ("_interfaceManager", manager));
        }

        /// <summary>
        /// type is taken as object so MatchType and MatchMapType values fit one helper, and the
        /// sprite is found by the English name, so the King of the Hill entry needs a sprite called
        /// "King of the Hill".
        /// </summary>
        private static T MatchOption<T>(T info, object type, string en, string ru) where T : MatchInfo
        {
            return Set(info, ("_type", type), ("_nameEn", en), ("_nameRu", ru), ("_sprite", Sprite(en)));
        }

        /// <summary>
        /// maps is the same MatchMapInfos list the match menu gets, so the constants and the
        /// interface read one map list.
        /// </summary>
        private static GeneralFunc.Constants Constants(MatchMapInfos maps)
        {
            // Two separate prefabs both get a DamageNumber component; only the prefab they come
            // from tells damage numbers from health numbers.
            var damageNumber = Engine.Prefab("DamageNumber").AddComponent<DamageNumber>();
            var healthNumber = Engine.Prefab("HealthNumber").AddComponent<DamageNumber>();

            // Burning deals 5 every 0.5 seconds, which is 10 per second for as long as it lasts.
            var burning = Set(new EffectData(), ("_damagePerTick", 5), ("_tickInterval", 0.5f));
            // Burning is the only effect type listed, so a lookup for any other effect type finds
            // no entry in this list.
            var effects = new List<GeneralFunc.Constants.EffectDataList>
            {
                Set(new GeneralFunc.Constants.EffectDataList(), ("_effectType", EffectType.Burning), ("_effectData", burning)),
            };

            // The three point backgrounds, for blue, yellow and unowned points, are grouped in
            // their own nested object.
            var sprites = Set(new GeneralFunc.Constants.Sprites(),
                ("_bluePointBackground", Sprite("PointBlue")),
                ("_yellowPointBackground", Sprite("PointYellow")),
                ("_defaultPointBackground", Sprite("PointDefault")));

            // The two team fields hold layer numbers (the code shifts 1 by them): 12 blue, 13 red.
            return Set(new GeneralFunc.Constants(),
                ("_damageNumberPrefab", damageNumber),
                ("_healthNumberPrefab", healthNumber),
                ("_matchMaps", maps),
                ("_layerRaycastFirstTeam", (LayerMask)LayerMask.NameToLayer("FirstTeam")),
                ("_layerRaycastSecondTeam", (LayerMask)LayerMask.NameToLayer("SecondTeam")),
                ("_searchEnemyLayer", (LayerMask)LayerMask.GetMask("FirstTeam", "SecondTeam")),
                ("_timeDelaySpawnPlayer", 6f),
                ("_colorRedTeam", new Color(0.9f, 0.25f, 0.2f)),
                ("_colorBlueTeam", new Color(0.2f, 0.45f, 0.95f)),
                ("_colorDead", new Color(0.35f, 0.35f, 0.35f)),
                ("_colorAlive", Color.white),
                ("_enemyIcon", Sprite("EnemyIcon")),
                ("_effects", effects),
                ("_sprites", sprites));
        }

        /// <summary>
        /// The rank out parameter is the empty node where PlayerRank later places the start
        /// screen's copy of the rank widgets.
        /// </summary>
        private static Interface_Start StartPanel(Transform parent, out Transform rank)
        {
            // This is the only Panel call here passed true; every other panel in this class passes
            // false.
            var start = Panel<Interface_Start>("StartPanel", parent, true);
            Transform panel = start.transform;

            var buttonStart = Button("StartButton", panel, Say("Play", "Играть"));
            // The game gives this button no action; it stays hidden.
            var buttonBack = Button("StartBackButton", panel, Say("Back", "Назад"));
            buttonBack.gameObject.SetActive(false);
            // Both buttons go into the nested object Part returns for _buttons, not onto
            // Interface_Start itself.
            Set(Part(start, "_buttons"), ("_buttonStart", buttonStart), ("_buttonBack", buttonBack));

            // The lambda reads InterfaceManager.Instance at click time, so it works even though
            // the manager's Setting member is filled only at the end of Build.
            Button("SettingsButton", panel, Say("Settings", "Настройки"), () => InterfaceManager.Instance.Setting.Enable());

            rank = Node("Rank", panel).transform;
            return start;
        }

        private static Interface_Setting SettingPanel(Transform parent)
        {
            var setting = Panel<Interface_Setting>("SettingsPanel", parent, false);
            Transform panel = setting.transform;

            // Sensitivity runs from 0.1 to 5 starting at 1, music from 0 to 1 starting at half,
            // and sound from 0 to 1 starting full.
            Set(setting,
                ("_inputFieldNickname", Field("NicknameField", panel)),
                ("_sensitivitySlider", Slider("SensitivitySlider", panel, 0.1f, 5f, 1f)),
                ("_musicVolumeSlider", Slider("MusicSlider", panel, 0f, 1f, 0.5f)),
                ("_soundVolumeSlider", Slider("SoundSlider", panel, 0f, 1f, 1f)),
                ("_buttonBack", Button("SettingsBackButton", panel, Say("Back", "Назад"))));
            return setting;
        }

        private static InterfaceLobbyBrowser LobbyPanel(Transform parent)
        {
            var lobby = Panel<InterfaceLobbyBrowser>("LobbyPanel", parent, false);
            Transform panel = lobby.transform;

            // The room row is a template: its RoomCollector gets its four texts and Join button
            // here, and the lobby gets the template together with the Rooms node as
            // _parentSetNewRoom.
            GameObject row = Prefab("RoomRow");
            Set(row.AddComponent<RoomCollector>(),
                ("_textName", Text("RoomName", row.transform)),
                ("_textNameMap", Text("RoomMap", row.transform)),
                ("_textType", Text("RoomMode", row.transform)),
                ("_textPlayers", Text("RoomPlayers", row.transform)),
                ("_buttonJoin", Button("JoinButton", row.transform, Say("Join", "Войти"))));

            Set(lobby, ("_prefabButtonRoom", row), ("_parentSetNewRoom", Node("Rooms", panel).transform));
            // Create match opens the CreateMatch panel through the manager instance, looked up
            // when the button is pressed.
            Button("CreateButton", panel, Say("Create match", "Создать матч"), () => InterfaceManager.Instance.CreateMatch.Enable());
            return lobby;
        }

        private static Interface_CreateMatch CreateMatchPanel(Transform parent)
        {
            var createMatch = Panel<Interface_CreateMatch>("CreateMatchPanel", parent, false);
            Transform panel = createMatch.transform;

            // Template for every mode and map button; its Button is added to the template root
            // itself, while the picture, name and outline are children.
            GameObject option = Prefab("MatchButton");
            Set(option.AddComponent<MatchViewInfo>(),
                ("_button", option.AddComponent<Button>()),
                ("_image", Image("Picture", option.transform)),
                ("_textName", Text("Name", option.transform)),
                ("_imageOutline", Image("Outline", option.transform)));

            var nameField = Field("RoomNameField", panel);
            // Modes and Maps are the empty parents the create panel is given for its mode and map
            // buttons.
            GameObject modes = Node("Modes", panel);
            GameObject maps = Node("Maps", panel);

            // Player counts 6, 8, ... 16: Init gives the i-th button (3 + i) * 2.
            var counts = new Button[6];
            for (int i = 0; i < counts.Length; i++)
            {
                int count = (3 + i) * 2;
                // The button name follows the count: i = 2 gives count 10, the name
                // "Players10Button" and the label 10.
                counts[i] = Button("Players" + count + "Button", panel, count.ToString());
                // Each count button gets its own ButtonCountPlayer and its own Outline image
                // child.
                Set(counts[i].gameObject.AddComponent<ButtonCountPlayer>(), ("_imageOutline", Image("Outline", counts[i].transform)));
            }

            Set(createMatch,
                ("_inputFieldNameRoom", nameField),
                ("_parentMatchType", modes.transform),
                ("_parentMatchMap", maps.transform),
                ("_buttonsCountPlayer", counts),
                ("_buttonCreateMatch", Button("CreateMatchButton", panel, Say("Create", "Создать"))),
                ("_prefabMatchType", option));

            // Back closes the CreateMatch panel through the manager instead of through the local
            // object.
            Button("CreateBackButton", panel, Say("Back", "Назад"), () => InterfaceManager.Instance.CreateMatch.Disable());
            return createMatch;
        }

        private static Interface_Load LoadPanel(Transform parent)
        {
            var load = Panel<Interface_Load>("LoadPanel", parent, false);
            var spinner = Image("Spinner", load.transform);
            Text("LoadText", load.transform, Say("Loading...", "Загрузка..."));
            // Only the spinner is stored in the panel; the loading text is a plain child the panel
            // does not reference.
            return Set(load, ("_loadingSpinner", spinner));
        }

        private static Interface_Faild FaildPanel(Transform parent)
        {
            var faild = Panel<Interface_Faild>("FaildPanel", parent, false);
            Text("FaildText", faild.transform, Say("Connection failed", "Ошибка подключения"));
            // OK only hides the panel; it is given no other action.
            Button("FaildCloseButton", faild.transform, "OK", faild.Disable);
            return faild;
        }

        private static Interface_Quit QuitPanel(Transform parent)
        {
            var quit = Panel<Interface_Quit>("QuitPanel", parent, false);
            Text("QuitText", quit.transform, Say("Leave the match?", "Покинуть матч?"));
            // Leave calls quit.Quit and then hides the panel, and Cancel hides the panel and then
            // calls OffCursor.
            Button("QuitButton", quit.transform, Say("Leave", "Выйти"), quit.Quit, quit.Disable);
            Button("QuitCancelButton", quit.transform, Say("Cancel", "Отмена"), quit.Disable, quit.OffCursor);
            return quit;
        }

        private static Interface_ChoseTeam ChoseTeamPanel(Transform parent)
        {
            var choseTeam = Panel<Interface_ChoseTeam>("ChoseTeamPanel", parent, false);
            Transform panel = choseTeam.transform;

            var blue = Button("BlueButton", panel, Say("Blue", "Синие"));
            // Both team buttons get the same HoverScaleEffect.
            blue.gameObject.AddComponent<HoverScaleEffect>();
            var red = Button("RedButton", panel, Say("Red", "Красные"));
            red.gameObject.AddComponent<HoverScaleEffect>();
            // The two team buttons go into the nested object Part returns for _buttonTeam.
            Set(Part(choseTeam, "_buttonTeam"), ("_blue", blue), ("_red", red));

            // Left counts sit in the Blue texts and right counts in the Red ones, so in this panel
            // left means blue and right means red.
            Set(choseTeam,
                ("_textCountPlayersLeft", Text("BlueCount", panel)),
                ("_textCountPlayersLeftName", Text("BlueCountWord", panel)),
                ("_textCountPlayersRight", Text("RedCount", panel)),
                ("_textCountPlayersRightName", Text("RedCountWord", panel)));
            return choseTeam;
        }

        private static Interface_ChoseCharacter CharacterPanel(Transform parent)
        {
            var character = Panel<Interface_ChoseCharacter>("CharacterPanel", parent, false);
            Transform panel = character.transform;

            GameObject preview = Prefab("HeroButton");
            Set(preview.AddComponent<HeroCollectorPreview>(),
                ("_button", preview.AddComponent<Button>()),
                ("_imageIcon", Image("Icon", preview.transform)),
                ("_textName", Text("Name", preview.transform)),
                ("_imageOutline", Image("Outline", preview.transform)));

            GameObject heroes = Node("Heroes", panel);
            GameObject top = Node("Top", panel);
            // HeroInfo is a group under Top holding the weapon images and hero texts, and it is
            // stored as the Hero part's _canvasGroup, so they are shown and hidden together.
            var info = Group("HeroInfo", top.transform, 0f);

            // Part is applied twice to reach the weapon view object nested inside the Hero part.
            Set(Part(Part(character, "Hero"), "_imageWeaponView"),
                ("_imageMain", Image("WeaponMain", info.transform)),
                ("_imageSecondary", Image("WeaponSecondary", info.transform)),
                ("_imageMelee", Image("WeaponMelee", info.transform)));

            // HeroCollectorManager goes on the same Heroes node that is given as _parentSet for
            // the buttons made from the hero template.
            Set(Part(character, "Hero"),
                ("_parentSet", heroes.transform),
                ("_prefab", preview),
                ("_heroCollectorManager", heroes.AddComponent<HeroCollectorManager>()),
                ("_top", top.transform),
                ("_canvasGroup", info),
                ("_textName", Text("HeroName", info.transform)),
                ("_textDescription", Text("HeroDescription", info.transform)),
                ("_imageIconShort", Image("HeroIcon", info.transform)));
            // The chosen team lives here; the panel sets it.
            Part(character, "Info");

            // Go is the only button this panel stores at its own level; the rest lives in its Hero
            // part.
            return Set(character, ("_buttonGo", Button("GoButton", panel, Say("Go!", "В бой!"))));
        }

        private static Interface_MainGame MainGamePanel(Transform parent, out PlayerViewManager playerView)
        {
            var mainGame = Panel<Interface_MainGame>("MainGamePanel", parent, false);
            Transform panel = mainGame.transform;

            GameObject health = Node("Health", panel);
            // Each HUD block sits under its own node and fills a nested part of
            // Interface_MainGame; health and ammo both carry a blue and a red sprite, one for each
            // team.
            Set(Part(mainGame, "_health"),
                ("_healthPanel", Image("HealthPanel", health.transform)),
                ("_image", Image("HealthBar", health.transform)),
                ("_text", Text("HealthText", health.transform)),
                ("_textAddableHealth", Text("HealthAdded", health.transform)),
                ("_colorAddableHealth", new Color(0.3f, 0.9f, 0.3f)),
                ("_spriteBlue", Sprite("HealthBlue")),
                ("_spriteRed", Sprite("HealthRed")));

            GameObject ammo = Node("Ammo", panel);
            Set(Part(mainGame, "_ammo"),
                ("_objectAmmo", ammo),
                ("_imageAmmoPanel", Image("AmmoPanel", ammo.transform)),
                ("_text", Text("AmmoText", ammo.transform)),
                ("_spriteBlue", Sprite("AmmoBlue")),
                ("_spriteRed", Sprite("AmmoRed")));

            // The death overlay is a group holding the respawn button, both stored in the _die
            // part.
            var die = Group("DiePanel", panel, 0f);
            Set(Part(mainGame, "_die"),
                ("_panel", die),
                ("_buttonRespawn", Button("RespawnButton", die.transform, Say("Respawn", "Возродиться"))));

            Set(Part(mainGame, "_crosshair"), ("_crosshair", Image("Crosshair", panel)));
            Set(mainGame, ("_iconCharacter", Image("CharacterIcon", panel)));

            // The chat is built under the HUD panel, but its returned ChatManager is not stored in
            // any field.
            playerView = TeamViews(panel);
            Chat(panel);
            return mainGame;
        }

        /// <summary>
        /// The top bar of the game HUD: team icons, timers, rounds won and the hill's players.
        /// </summary>
        private static PlayerViewManager TeamViews(Transform parent)
        {
            // Team icons, round markers, timers and the hill readout all sit under this one node.
            var playerView = Add<PlayerViewManager>("TeamViews", parent);
            Transform views = playerView.transform;

            GameObject icon = Prefab("PlayerIcon");
            Set(icon.AddComponent<PlayerViewCollector>(),
                ("_imageBackground", Image("Background", icon.transform)),
                ("_imagePreview", Image("Preview", icon.transform)));

            // Two round markers per side match the _countRound of 2 given to both mode managers in
            // Maps.
            var rounds = Group("Rounds", views, 0f);
            var left = new Image[2];
            var right = new Image[2];
            for (int i = 0; i < 2; i++)
            {
                left[i] = Image("RoundLeft" + (i + 1), rounds.transform);
                right[i] = Image("RoundRight" + (i + 1), rounds.transform);
                // Every round marker starts hidden.
                left[i].enabled = false;
                right[i].enabled = false;
            }
            Set(Part(playerView, "_roundView"), ("_canvasGroup", rounds), ("_imageLeft", left), ("_imageRight", right));

            // One group per timer state: preparation, free play, King of the Hill with our and
            // their time, and Point Capture.
            var prepare = Group("TimerPrepare", views, 0f);
            var free = Group("TimerFree", views, 0f);
            var king = Group("TimerKingOfTheHill", views, 0f);
            var multi = Group("TimerPointCapture", views, 0f);
            Set(Part(playerView, "_timers"),
                ("_canvasGroupPrepare", prepare), ("_textTimerPrepare", Text("PrepareTime", prepare.transform)),
                ("_canvasGroupFree", free), ("_textTimerFree", Text("FreeTime", free.transform)),
                ("_canvasGroupKingOfTheHill", king),
                ("_textTimerKingOfTheHillBlue", Text("OurTime", king.transform)),
                ("_textTimerKingOfTheHillYellow", Text("TheirTime", king.transform)),
                ("_canvasGroupMultiCapture", multi), ("_timerMultiCapture", Text("CaptureTime", multi.transform)));

            var hill = Group("HillPlayers", views, 0f);
            // The capture slider runs from 0 to 1 and starts at 0; it cannot be dragged and starts
            // hidden, so it is only a readout.
            var capture = Slider("CaptureSlider", hill.transform, 0f, 1f, 0f);
            capture.interactable = false;
            capture.gameObject.SetActive(false);
            Set(Part(playerView, "_interfaceKingOfTheHill"),
                ("_canvasGroupTextPlayers", hill),
                ("_textCountPlayerBlue", Text("HillBlue", hill.transform)),
                ("_textCountPlayerYellow", Text("HillYellow", hill.transform)),
                ("_sliderCapture", capture));

            // The icon template gets a background and a preview image; the manager gets it
            // together with one parent node for each team.
            return Set(playerView,
                ("_imageLeft", Image("TeamLeft", views)),
                ("_imageRight", Image("TeamRight", views)),
                ("_parentSetMyTeam", Node("MyTeam", views).transform),
                ("_parentSetEnemyTeam", Node("EnemyTeam", views).transform),
                ("_prefab", icon));
        }

        private static ChatManager Chat(Transform parent)
        {
            var chat = Add<ChatManager>("Chat", parent);
            var chatButton = Button("ChatButton", chat.transform, Say("Chat", "Чат"));
            GameObject chatPanel = Node("ChatPanel", chat.transform);

            GameObject message = Prefab("ChatMessage");
            // The message template's Text sits on its root object, not on a child.
            Set(message.AddComponent<MessegeChatCollector>(), ("_text", message.AddComponent<Text>()));

            // These ChatManager fields carry no underscore except the prefab, so each name here
            // must match its member exactly.
            return Set(chat,
                ("chatPanel", chatPanel),
                ("chatButton", chatButton),
                ("MessageContainer", Node("ChatMessages", chatPanel.transform).transform),
                ("messageInput", Field("ChatField", chatPanel.transform)),
                ("sendButton", Button("SendButton", chatPanel.transform, Say("Send", "Отправить"))),
                ("_messagePrefab", message));
        }

        private static Interface_ScopeOverlay ScopeOverlayPanel(Transform parent)
        {
            var scope = Panel<Interface_ScopeOverlay>("ScopeOverlayPanel", parent, false);
            // Scope image, progress bar and progress text are all direct children of the overlay
            // panel.
            return Set(scope,
                ("_scopeOverlay", Image("Scope", scope.transform)),
                ("_scopeProgressBar", Image("ScopeProgressBar", scope.transform)),
                ("_scopeProgressText", Text("ScopeProgressText", scope.transform)));
        }

        private static Interface_PlayerList PlayerListPanel(Transform parent)
        {
            var playerList = Panel<Interface_PlayerList>("PlayerListPanel", parent, false);
            Transform panel = playerList.transform;

            // Player row template for the scoreboard: hero image with background, level, name and
            // score.
            GameObject row = Prefab("PlayerRow");
            Set(row.AddComponent<PlayerInfoTabCollector>(),
                ("_imageHeroBackground", Image("HeroBackground", row.transform)),
                ("_imageHero", Image("Hero", row.transform)),
                ("_textLevel", Text("Level", row.transform)),
                ("_textName", Text("Name", row.transform)),
                ("_textScore", Text("Score", row.transform)));

            // Left and right each get a count text and a parent node for the rows made from the
            // template.
            return Set(playerList,
                ("_textCountPlayersLeft", Text("LeftCount", panel)),
                ("_parentLeft", Node("LeftPlayers", panel).transform),
                ("_textCountPlayersRight", Text("RightCount", panel)),
                ("_parentRight", Node("RightPlayers", panel).transform),
                ("_prefab", row));
        }

        private static Interface_PlayerHover PlayerHoverPanel(Transform parent)
        {
            // Unlike the other panels this one is a Canvas, made with true, and the component's
            // _panel is the HoverInfo group inside it rather than the canvas itself.
            var canvas = Canvas("PlayerHoverPanel", parent, true);
            var hover = canvas.gameObject.AddComponent<Interface_PlayerHover>();
            var info = Group("HoverInfo", canvas.transform, 0f);
            // The health texts and bar sit under their own container so _healthContainer holds
            // them together.
            GameObject health = Node("HoverHealth", info.transform);

            Set(Part(hover, "_playerInfo"),
                ("_nicknameText", Text("HoverName", info.transform)),
                ("_healthContainer", health),
                ("_healthText", Text("HoverHealthText", health.transform)),
                ("_healthBar", Image("HoverHealthBar", health.transform)));
            return Set(hover, ("_panel", info));
        }

        private static Interface_InfoKill InfoKillPanel(Transform parent)
        {
            // Shows the killer's background, name and health.
            var infoKill = Panel<Interface_InfoKill>("InfoKillPanel", parent, false);
            return Set(infoKill,
                ("_imageBackground", Image("KillerBackground", infoKill.transform)),
                ("_textName", Text("KillerName", infoKill.transform)),
                ("_textHealth", Text("KillerHealth", infoKill.transform)));
        }

        private static Interface_MobileInput MobileInputPanel(Transform parent)
        {
            // The only panel here that gets no children and no fields.
            return Panel<Interface_MobileInput>("MobileInputPanel", parent, false);
        }

        /// <summary>
        /// Level, name and experience shown twice: on the start screen and in the panel shown
        /// after a game.
        /// </summary>
        private static Interface_PlayerRank PlayerRank(Transform parent, Transform onStart)
        {
            // The in-game RankPanel is a Canvas under this node and is created with false, unlike
            // the hover canvas.
            var playerRank = Add<Interface_PlayerRank>("PlayerRank", parent);
            var inGame = Canvas("RankPanel", playerRank.transform, false);
            // places[0] is the start screen's Rank node and places[1] the in-game panel, and every
            // array below uses index 0 for the start screen and index 1 for the panel.
            Transform[] places = { onStart, inGame.transform };

            var icons = new Image[2];
            var levels = new Text[2];
            var names = new Text[2];
            var bars = new Image[2];
            var xp = new Text[2];
            var nextXp = new Text[2];
            // The loop runs twice and puts children with the same names under each place.
            for (int i = 0; i < places.Length; i++)
            {
                icons[i] = Image("RankIcon", places[i]);
                names[i] = Text("RankName", places[i]);
                levels[i] = Text("RankLevel", places[i]);
                bars[i] = Image("RankBar", places[i]);
                xp[i] = Text("RankXP", places[i]);
                nextXp[i] = Text("RankNextXP", places[i]);
            }

            // Ten rank sprites, index i holding the sprite named "Rank" + i, from Rank0 to Rank9.
            var rankIcons = new Sprite[10];
            for (int i = 0; i < rankIcons.Length; i++)
            {
                rankIcons[i] = Sprite("Rank" + i);
            }

            // _addXPText exists only in the in-game panel, so only that copy has a text for added
            // experience.
            return Set(playerRank,
                ("_rankIcon", icons), ("_rankLevelText", levels), ("_playerNameText", names),
                ("_progressBar", bars), ("_currentXPText", xp), ("_nextXPText", nextXp),
                ("_PanelInGame", inGame),
                ("_addXPText", Text("RankAddedXP", inGame.transform)),
                ("_rankIcons", rankIcons));
        }
    }
}
