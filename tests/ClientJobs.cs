/*
 * Drives the client through its main-menu jobs as typed commands, with each test booting a fresh
 * game through Play.Boot and then checking the panels shown, the visible texts and the master's
 * room list. Boot resets the engine and, unless restarting, moves the save file to a new temp
 * path, so tests share no progress; a restart keeps the path so saved values are read back. Rooms
 * opened by other players are added with AddRoom before the lobby opens.
 */
using System.Linq;
using MasterServerToolkit.MasterServer;
using Xunit;
using static Tests.Play;

namespace Tests
{
    public class ClientJobs
    {
        [Fact]
        public void Job01_StartConnectsToMasterAndShowsLobby()
        {
            Boot();
            Assert.True(Shown(Ui.Start));
            Do("click StartButton");
            Assert.True(Shown(Ui.Lobby));
            Assert.False(Shown(Ui.Start));

            // A second Boot in the same test starts over with --no-master, so the same click must
            // land on the failure panel.
            Boot(noMaster: true);
            Do("click StartButton");
            Assert.True(Shown(Ui.Faild));
        }

        [Fact]
        public void Job02_LobbyListsRooms()
        {
            Boot("ru");
            AddRoom("Alpha", 2, "Building", "PointCapture");
            // The half-second wait gives the lobby time to fetch and draw the room added before
            // the click.
            Do("click StartButton", "wait 0.5");
            Assert.Equal(new[] { "Alpha" }, Texts("RoomName"));
            Assert.Equal(new[] { "Стройка" }, Texts("RoomMap"));
            Assert.Equal(new[] { "Захват точек" }, Texts("RoomMode"));
            // Players read as OnlinePlayers over MaxPlayers, which AddRoom fixes at 8.
            Assert.Equal(new[] { "2/8" }, Texts("RoomPlayers"));
        }

        [Fact]
        public void Job03_CreateMatchRegistersAndJoinsRoom()
        {
            Boot();
            // Mode and map are chosen by clicking their visible labels; the three-second wait lets
            // the room register and the join finish before the master is queried.
            Do("click StartButton", "click CreateButton", "type RoomNameField Abc", "click Point Capture", "click Trampolines",
                "click Players8Button", "click CreateMatchButton", "wait 3");
            GameInfoPacket room = Listed().Single();
            Assert.Equal("Abc", room.Name);
            Assert.Equal(8, room.MaxPlayers);
            Assert.Equal("Trampolines", room.Properties.AsString(Mst.Args.Names.MapName));
            Assert.Equal("PointCapture", room.Properties.AsString(Mst.Args.Names.MatchType));
            Assert.True(Shown(Ui.ChoseTeam));
        }

        [Fact]
        public void Job04_JoinRoomFromList()
        {
            Boot();
            AddRoom("Alpha", 0);
            Do("click StartButton", "wait 0.5", "click JoinButton", "wait 0.5");
            Assert.True(Shown(Ui.ChoseTeam));
            Assert.False(Shown(Ui.Lobby));
            Assert.False(Shown(Ui.Load));
        }

        [Fact]
        public void Job19_SettingsSavedAndLoadedAtNextStart()
        {
            Boot();
            Do("click SettingsButton", "type NicknameField Neo", "slide SensitivitySlider 2.5", "slide MusicSlider 0.2",
                "slide SoundSlider 0.7", "click SettingsBackButton");
            Assert.False(Shown(Ui.Setting));
            Assert.Equal("Neo", Texts("RankName").First());

            // restart: true keeps SavePath while Engine.Reset drops the cached saves, so these
            // values can only come back from the save file.
            Boot(restart: true);
            Do("click SettingsButton");
            Assert.Contains("field NicknameField \"Neo\"", Show());
            Assert.Contains("slider SensitivitySlider 2.5", Show());
            Assert.Contains("slider MusicSlider 0.2", Show());
            Assert.Contains("slider SoundSlider 0.7", Show());
            Assert.Equal("Neo", Texts("RankName").First());
        }
    }
}
