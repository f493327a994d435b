using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Game.Enemy;
using General.Interface;
using MasterServerToolkit.MasterServer;
using Stubs;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The game as the start joins it, driven by the player's typed commands.
    /// </summary>
    public static class Play
    {
        private static readonly StringWriter _log = new StringWriter();

        public static InterfaceManager Ui => InterfaceManager.Instance;

        /// <summary>Boots through the start, on a fresh save file unless the last one is kept (a restart).</summary>
        public static void Boot(string lang = "en", bool noMaster = false, bool restart = false)
        {
            Console.SetOut(_log);
            _log.GetStringBuilder().Clear();
            Engine.Reset();
            if (!restart)
            {
                File.Delete(YG.YG2.SavePath);
                YG.YG2.SavePath = Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid() + ".json");
            }
            Start.Program.Boot(noMaster ? new[] { "--lang", lang, "--no-master" } : new[] { "--lang", lang });
        }

        /// <summary>Typed commands, one each; a command the game refuses fails the test.</summary>
        public static void Do(params string[] lines)
        {
            foreach (string line in lines)
            {
                int from = _log.GetStringBuilder().Length;
                Commands.Execute(line);
                string said = _log.ToString().Substring(from);
                Assert.False(said.Contains("error: "), line + " -> " + said);
            }
        }

        public static string Show() => Commands.Show();

        /// <summary>What the game has printed since the last boot.</summary>
        public static string Said => _log.ToString();

        public static bool Shown(Interface_Base panel) => panel.Canvas.enabled;

        /// <summary>The visible texts named so, in the order shown.</summary>
        public static string[] Texts(string name) =>
            Regex.Matches(Show(), "^ *" + Regex.Escape(name) + ": (.*?)\\r?$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();

        /// <summary>A timer text (mm:ss) in seconds.</summary>
        public static float Seconds(string name)
        {
            string[] t = Texts(name).Single().Split(':');
            return int.Parse(t[0]) * 60 + int.Parse(t[1]);
        }

        /// <summary>Start, create a room of that mode and map (six players) and wait until it is joined.</summary>
        public static void JoinRoom(string mode = "King of the Hill", string map = "Terminal") =>
            Do("click StartButton", "click CreateButton", "click " + mode, "click " + map, "click Players6Button",
                "click CreateMatchButton", "wait 4");

        /// <summary>JoinRoom, then play as a Blue hero (Pyro 0, Medic 1, Sniper 2) until the doors open.</summary>
        public static void EnterRoom(string mode = "King of the Hill", string hero = "Pyro")
        {
            JoinRoom(mode);
            Do("click BlueButton", "click " + hero, "click GoButton", "wait 5");
        }

        /// <summary>The local player's body.</summary>
        public static Enemy Me => Bodies.Single(e => e.IsOwner);

        public static string MyName => Me.GetComponentInChildren<NicknameView>().Nickname.Value;

        public static Enemy[] Bodies => UnityEngine.Object.FindObjectsOfType<Enemy>();

        /// <summary>`bot TEAM HERO`; the bot's body is put at the given place (the bot walks there).</summary>
        public static Enemy Bot(string team, int hero, Vector3? at = null)
        {
            string name = "Bot" + (Bodies.Count(e => e.name.StartsWith("Bot")) + 1);
            Do("bot " + team + " " + hero);
            Enemy bot = Bodies.Single(e => e.name == name);
            if (at != null)
            {
                bot.transform.position = at.Value;
                Engine.Step(1);
            }
            return bot;
        }

        /// <summary>A point ahead of the local player.</summary>
        public static Vector3 Ahead(float metres) => Me.transform.position + Me.transform.rotation * Vector3.forward * metres;

        /// <summary>`botfire BOT TARGET` the given times, waiting for the Sniper's rifle between shots.</summary>
        public static void BotFires(string bot, string target, int shots)
        {
            for (int i = 0; i < shots; i++)
            {
                if (i > 0)
                {
                    Do("wait 1.3");
                }
                Do("botfire " + bot + " " + target);
            }
        }

        /// <summary>Turns to the object and walks forward onto it.</summary>
        public static void WalkTo(string name)
        {
            Do("aim " + name);
            Vector3 to = UnityEngine.Object.FindObjectsOfType<Transform>().First(t => t.name == name && !(t is RectTransform)).position - Me.transform.position;
            to.y = 0f;
            float speed = Ui.Character.Hero.CurrentHeroConfig.MaxStableMoveSpeed;
            Do(string.Format(CultureInfo.InvariantCulture, "move 0 1 {0:0.00}", to.magnitude / speed));
        }

        /// <summary>Blue holds the hill for two rounds.</summary>
        public static void WinKingOfTheHill()
        {
            for (int round = 1; round <= 2; round++)
            {
                WalkTo("Hill");
                Do("wait 25.5", round == 1 ? "wait 10.5" : "wait 5.5");
            }
        }

        /// <summary>The master's room list (the stand-in keeps it internal).</summary>
        public static List<GameInfoPacket> MasterRooms =>
            (List<GameInfoPacket>)typeof(Mst).GetField("Rooms", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>The rooms the master lists to a client.</summary>
        public static List<GameInfoPacket> Listed()
        {
            List<GameInfoPacket> rooms = null;
            Mst.Client.Matchmaker.FindGames(games => rooms = games);
            return rooms;
        }

        /// <summary>A room another player opened on the master.</summary>
        public static GameInfoPacket AddRoom(string name, int players, string map = "Terminal", string mode = "KingOfTheHill")
        {
            List<GameInfoPacket> rooms = MasterRooms;
            var room = new GameInfoPacket { Id = 100 + rooms.Count, Name = name, OnlinePlayers = players, MaxPlayers = 8 };
            room.Properties.Add(Mst.Args.Names.RoomName, name);
            room.Properties.Add(Mst.Args.Names.RoomMaxConnections, 8);
            room.Properties.Add(Mst.Args.Names.MapName, map);
            room.Properties.Add(Mst.Args.Names.MatchType, mode);
            rooms.Add(room);
            return room;
        }
    }
}
