/*
 * Checks client rules at their edges: refusing an incomplete room form, ordering and reusing lobby
 * rows, clamping loaded settings, hiding the nickname field once in a room, and the experience
 * each level costs. The lobby test edits the master's list through MasterRooms and the packets
 * AddRoom returns, so later refreshes see the changes.
 */
using System.IO;
using System.Linq;
using General;
using General.Interface;
using MasterServerToolkit.MasterServer;
using Stubs;
using UnityEngine;
using Xunit;
using static Tests.Play;

namespace Tests
{
    public class ClientRules
    {
        [Fact]
        public void CreateMatchRefusesWithoutModeOrMapAndNamesEmptyRoom()
        {
            Boot();
            // With neither mode nor map chosen nothing is registered; a mode alone is still
            // refused, and the form stays open without the loading panel.
            Do("click StartButton", "click CreateButton", "click CreateMatchButton");
            Assert.Empty(Listed());
            Do("click King of the Hill", "click CreateMatchButton");
            Assert.Empty(Listed());
            Assert.True(Shown(Ui.CreateMatch));
            Assert.False(Shown(Ui.Load));
            // The name field is left empty, so the room gets a generated name: Room_ and four
            // digits.
            Do("click Terminal", "click Players6Button", "click CreateMatchButton");
            Assert.Matches("^Room_[0-9]{4}$", Listed().Single().Name);
        }

        [Fact]
        public void LobbyPutsMostPlayersFirstAndReusesRowsById()
        {
            Boot();
            GameInfoPacket a = AddRoom("A", 1);
            AddRoom("B", 3);
            GameInfoPacket c = AddRoom("C", 2);
            Do("click StartButton", "wait 0.5");
            // Rows are sorted by OnlinePlayers, most first: B 3, C 2, A 1.
            Assert.Equal(new[] { "B", "C", "A" }, Texts("RoomName"));
            // Row A is kept to prove that the next refresh updates it in place instead of building
            // a new one.
            var rowA = Object.FindObjectsOfType<RoomCollector>().Single(r => r.GameInfo.Name == "A");

            // Changing the packets the master holds reorders the next refresh to A 5, B 3, C 0.
            a.OnlinePlayers = 5;
            c.OnlinePlayers = 0;
            Do("wait 0.5");
            Assert.Equal(new[] { "A", "B", "C" }, Texts("RoomName"));
            Assert.Equal("5/8", Texts("RoomPlayers")[0]);
            Assert.Same(rowA, Object.FindObjectsOfType<RoomCollector>().First(r => r.GameInfo.Name == "A"));

            MasterRooms.Remove(c);
            Do("wait 0.5");
            Assert.Equal(new[] { "A", "B" }, Texts("RoomName"));
        }

        [Fact]
        public void SettingsLoadClampsAndNicknameOnlyBeforeJoining()
        {
            Boot();
            // Out-of-range values are written straight into the save file, then read at the
            // restart: sensitivity 9 must show as 5, music 3 as 1, sound -1 as 0, and a null
            // nickname as an empty field.
            File.WriteAllText(YG.YG2.SavePath,
                "{\"nickname\":null,\"PlayerLevel\":1,\"musicVolume\":3,\"soundVolume\":-1,\"mouseSensitivity\":9}");
            Boot(restart: true);
            Do("click SettingsButton");
            // The trailing space keeps a value such as 5.5 from matching 5.
            Assert.Contains("slider SensitivitySlider 5 ", Show());
            Assert.Contains("slider MusicSlider 1 ", Show());
            Assert.Contains("slider SoundSlider 0 ", Show());
            Assert.Contains("field NicknameField \"\"", Show());
            Do("click SettingsBackButton");

            EnterRoom();
            // With no nickname saved, the in-room name is Player and four digits.
            Assert.Matches("^Player[0-9]{4}$", Texts("NicknameText").Single());
            Do("key Period");
            Assert.True(Shown(Ui.Setting));
            Assert.DoesNotContain("NicknameField", Show());
        }

        [Fact]
        public void RankXpPerLevelBand()
        {
            Boot();
            var rank = Ui.PlayerRank;
            int[] bands = { 750, 1250, 2000, 3000, 4500 };
            int total = 0;
            for (int band = 0; band < bands.Length; band++)
            {
                // One XP short of a band's 25 levels leaves the player at the band's last level,
                // and the last point moves them on. So 750 XP per level covers levels 1 to 25, and
                // 4500 covers levels 101 to 125.
                rank.AddExperience(bands[band] * 25 - 1);
                Assert.Equal("Level " + (band * 25 + 25), Texts("RankLevel").First());
                rank.AddExperience(1);
                total += bands[band] * 25;
                Assert.Equal("Level " + (band * 25 + 26), Texts("RankLevel").First());
                Assert.Equal(total.ToString(), Texts("RankXP").First());
            }
            // After the loop total is 25 × 11500 = 287500; from level 126 each level costs 7000,
            // so RankNextXP reads 301500.
            rank.AddExperience(6999);
            Assert.Equal("Level 126", Texts("RankLevel").First());
            rank.AddExperience(1);
            Assert.Equal("Level 127", Texts("RankLevel").First());
            Assert.Equal((total + 7000 + 7000).ToString(), Texts("RankNextXP").First());
            Assert.Equal(127, YG.YG2.saves.PlayerLevel);
        }
    }
}
