using System;
using FishNet.Managing;
using FishNet.Object;
using Game.Loop;
using General;
using General.Interface;
using KinematicCharacterControllerNetworked.Examples;
using MasterServerToolkit.MasterServer;
using Online.Boot;
using Stubs;
using UnityEngine;
using static Start.UiBuilder;

namespace Start
{
    /// <summary>
    /// The "Room" scene as the Inspector set it: the network manager and room server, the game loop
    /// with its maps, timer and player data, the map vote, the mode panels and the player spawner.
    /// Objects are made in the order their Awake reads each other: the loop, its maps and its timer first.
    /// </summary>
    public static class RoomScene
    {
        /// <summary>
        /// Registers the scene and the start's room commands, `aim`, `bot`, `botgo` and `botfire`.
        /// </summary>
        public static void Register()
        {
            Engine.RegisterScene("Room", Build);
            Commands.Register("aim", Aim);
            Commands.Register("bot", BotClient.Join);
            Commands.Register("botgo", BotClient.Go);
            Commands.Register("botfire", BotClient.Fire);
        }

        public static void Build()
        {
            Heroes.Fill(GeneralFunc.Instance.Hero);
            BotClient.Clear();

            // The project's layer collision matrix: a team's projectiles (put on its layer) pass
            // through that team's players and through each other.
            Physics.IgnoreLayerCollision(12, 12);
            Physics.IgnoreLayerCollision(13, 13);

            var network = new GameObject("NetworkManager").AddComponent<NetworkManager>();
            new GameObject("RoomServerManager").AddComponent<RoomServerManager>();

            var loop = Networked("GameLoopManager").AddComponent<GameLoopManager>();

            // The maps come before the timer, so a mode's tick updates the HUD before the timer's own
            // Update in a frame, as the tick's message would arrive before it over the network.
            Set(loop, ("_mapList", Maps.Build()));
            Networked("GameLoop_Timer").AddComponent<GameLoop_Timer>();
            Networked("GameDataManager").AddComponent<GameDataManager>();

            MapVote();
            RoundView();
            ModeKingOfTheHill();
            ModePointCapture();

            GameObject spawnerNode = Networked("PlayerSpawner");
            spawnerNode.transform.SetParent(network.transform, false);
            var spawner = Set(spawnerNode.AddComponent<PlayerSpawnerOnline>(),
                ("_playerPrefab", PlayerPrefab.Build()),
                ("_cameraPrefab", PlayerPrefab.SceneCamera()));
            Set(spawnerNode.AddComponent<PlayerSetup>(), ("_playerSpawnerOnline", spawner));
        }

        private static GameObject Networked(string name)
        {
            var node = new GameObject(name);
            node.AddComponent<NetworkObject>();
            return node;
        }

        /// <summary>
        /// The vote for the next map: one row per map of the mode, its votes and the time left.
        /// </summary>
        private static void MapVote()
        {
            var canvas = Canvas("MapVotePanel", null, true);
            GameObject panel = canvas.gameObject;
            panel.AddComponent<NetworkObject>();
            Set(panel.AddComponent<MatchViewVoteManager>(), ("_canvas", canvas));

            Text("MapVoteTitle", panel.transform, Say("Vote for the next map", "Голосование за следующую карту"));
            var timer = Text("MapVoteTimer", panel.transform);

            // The map's name is the vote button's label.
            GameObject row = Prefab("MapVoteRow");
            var button = Button("VoteButton", row.transform, null);
            Set(row.AddComponent<MatchViewVoteInfo>(),
                ("_button", button),
                ("_image", Image("MapPicture", button.transform)),
                ("_textName", Text("MapName", button.transform)),
                ("_imageOutline", Image("MapOutline", row.transform)),
                ("_textCount", Text("MapVotes", row.transform)));

            Set(panel.AddComponent<MatchViewVoteCollector>(),
                ("_parent", Node("MapVoteMaps", panel.transform).transform),
                ("_prefab", row),
                ("_textTimer", timer));
        }

        private static void RoundView()
        {
            var view = Panel<Interface_RoundView>("RoundViewPanel", null, true);
            var result = Group("RoundResult", view.transform);
            Set(view,
                ("_canvasGroup", result),
                ("_textBlueRounds", Text("BlueRounds", result.transform)),
                ("_textRedRounds", Text("RedRounds", result.transform)),
                ("_textWinner", Text("RoundWinner", result.transform)));
        }

        private static void ModeKingOfTheHill()
        {
            var mode = Panel<Interface_Mode_KingOfTheHill>("KingOfTheHillPanel", null, true);
            Set(mode,
                ("_imagePoint", Image("HillPoint", mode.transform)),
                ("_imageProgress", Image("HillProgress", mode.transform)),
                ("_textPlayersBlue", Text("HillPlayersBlue", mode.transform, "0")),
                ("_textPlayersRed", Text("HillPlayersRed", mode.transform, "0")));
        }

        /// <summary>
        /// One cell per point of the chain, from the blue base; a closed point shows its lock.
        /// </summary>
        private static void ModePointCapture()
        {
            var mode = Panel<Interface_Mode_CaptureThePoint>("PointCapturePanel", null, true);
            var cells = new Interface_Mode_CaptureThePoint.PointCell[5];

            for (int i = 0; i < cells.Length; i++)
            {
                var background = Image("Point" + (i + 1), mode.transform);
                cells[i] = Set(new Interface_Mode_CaptureThePoint.PointCell(),
                    ("_background", background),
                    ("_progress", Image("Point" + (i + 1) + "Progress", background.transform)),
                    ("_blocked", Text("Point" + (i + 1) + "Locked", background.transform, Say("locked", "закрыта")).gameObject));
            }

            Set(mode, ("_cells", cells));
        }

        /// <summary>
        /// `aim NAME`: turns the local player's view (body yaw, camera pitch) onto the object NAME.
        /// </summary>
        private static void Aim(string[] args)
        {
            string name = args.Length > 0 ? args[0] : "";
            Transform target = WorldObject(name);
            ExamplePlayerNetworked player = Array.Find(UnityEngine.Object.FindObjectsOfType<ExamplePlayerNetworked>(), p => p.IsOwner);

            if (target == null || player == null)
            {
                Console.WriteLine(target == null ? "error: nothing named " + name : "error: no player to aim with");
                return;
            }

            Turn(player.transform, target);
            Engine.Step(1);
        }

        /// <summary>
        /// The object of the world named so: the HUD has cells named like the capture points.
        /// </summary>
        public static Transform WorldObject(string name)
        {
            return Array.Find(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.gameObject.name == name && !(t is RectTransform));
        }

        /// <summary>
        /// Turns a player's body (yaw) and the eyes its camera hangs on (pitch) onto the target.
        /// </summary>
        public static void Turn(Transform player, Transform target)
        {
            Transform eyes = Eyes(player);
            var collider = target.GetComponent<Collider>();
            Vector3 look = (collider != null ? collider.bounds.center : target.position) - eyes.position;

            float yaw = MathF.Atan2(look.x, look.z) * 180f / MathF.PI;
            float pitch = -MathF.Atan2(look.y, MathF.Sqrt(look.x * look.x + look.z * look.z)) * 180f / MathF.PI;
            player.rotation = Quaternion.Euler(0f, yaw, 0f);
            eyes.localRotation = Quaternion.Euler(pitch, 0f, 0f);
        }

        /// <summary>
        /// Where the player's camera hangs: BootstrapPlayer puts it there.
        /// </summary>
        public static Transform Eyes(Transform player)
        {
            return (Transform)Inspector.Get(player.GetComponent<BootstrapPlayer>(), "_parentSetCamera");
        }
    }
}
