/*
 * Plays through a room as the local player, one test per job: team and hero choice, movement, each
 * weapon, the scope, death and respawn, scoreboard, both match modes, map voting, rank, mid-game
 * changes, hovering, quitting, chat and small scene effects. Most tests boot, then EnterRoom
 * creates a six-player room, joins Blue with a hero and waits until the doors open. Bot adds bots
 * named Bot1, Bot2 in order of creation, optionally at a point from Ahead, so weapons can be aimed
 * at them. The waits in each command list decide when an assertion samples a timer, health or
 * score.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Game.Enemy;
using Game.Loop;
using General;
using General.Interface;
using MasterServerToolkit.MasterServer;
using Stubs;
using UnityEngine;
using Xunit;
using static Tests.Play;

namespace Tests
{
    public class RoomJobs
    {
        [Fact]
        public void Job05_ChooseTeam()
        {
            Boot("ru");
            // The game was booted with ru, so the Russian labels of the mode and map buttons are
            // clicked.
            JoinRoom("Царь горы", "Терминал");
            // One Red bot makes the counts 0 and 1, and the word after each count takes a
            // different form for those two numbers.
            Bot("Red", 1);
            Do("wait 0.5");
            Assert.Equal(new[] { "0", " ИГРОКОВ", "1", " ИГРОК" },
                new[] { "BlueCount", "BlueCountWord", "RedCount", "RedCountWord" }.Select(n => Texts(n).Single()));
            Do("hover BlueButton");
            // Show lists widgets in drawing order, so a later position means the hovered button is
            // drawn on top.
            Assert.True(Show().IndexOf("button BlueButton") > Show().IndexOf("button RedButton"), "the hovered button comes to the front");
            Do("hover RedButton");
            Assert.True(Show().IndexOf("button RedButton") > Show().IndexOf("button BlueButton"));
            Do("click BlueButton");
            Assert.True(Shown(Ui.Character));
            Assert.False(Shown(Ui.ChoseTeam));
        }

        [Fact]
        public void Job06_ChooseHeroAndSpawn()
        {
            Boot();
            JoinRoom();
            // The one-second wait lets the hero panel show the chosen hero's name before Go is
            // clicked.
            Do("click BlueButton", "click Medic", "wait 1");
            Assert.Equal("Medic", Texts("HeroName").Single());
            Do("click GoButton", "wait 0.5");
            Assert.True(Shown(Ui.MainGame));
            Assert.Equal("150", Texts("HealthText").Single());
            Assert.Empty(Texts("AmmoText"));
            Assert.Equal(TeamType.Blue, Me.GetTeam());
            // Blue spawns at z below -20; Job20 shows that Red spawns above 20.
            Assert.True(Me.transform.position.z < -20f);
            Assert.Matches("^Player[0-9]{4}$", Texts("NicknameText").Single());
            Assert.Single(Object.FindObjectsOfType<PlayerViewCollector>());
            Assert.Single(Object.FindObjectsOfType<PlayerInfoTabCollector>());

            // Seven Blue bots fill the team to eight; each body must get a distinct position, and
            // none may log a duplicate list entry.
            for (int i = 0; i < 7; i++)
            {
                Bot("Blue", 0);
            }
            Assert.Equal(8, Bodies.Select(b => b.transform.position).Distinct().Count());
            Assert.DoesNotContain("already exists in the list", Said);
        }

        [Fact]
        public void Job07_MoveLookJump()
        {
            Boot();
            JoinRoom();
            // Moving before the doors open must leave the player behind z -20.4, stopped by the
            // gate.
            Do("click BlueButton", "click Medic", "click GoButton", "move 0 1 2");
            Assert.True(Me.transform.position.z < -20.4f, "the closed gate stops the player");
            // Four seconds later the gate is open, and one second forward covers 6 to 8.5 metres.
            Do("wait 4");
            float z = Me.transform.position.z;
            Do("move 0 1 1");
            Assert.InRange(Me.transform.position.z - z, 6f, 8.5f);
            float yaw = Me.transform.eulerAngles.y;
            Do("look 10 0");
            Assert.NotEqual(yaw, Me.transform.eulerAngles.y);
            // P opens the quit panel, which blocks movement until QuitCancelButton closes it.
            Do("key P");
            z = Me.transform.position.z;
            Do("move 0 1 0.5");
            Assert.Equal(z, Me.transform.position.z);
            Do("click QuitCancelButton");

            // Each jump is sampled over 60 single engine steps, keeping the peak above the
            // starting ground; a second Space 0.2 s in must beat one jump by half a metre.
            float ground = Me.transform.position.y, single = 0f, twice = 0f;
            Do("key Space");
            for (int i = 0; i < 60; i++, Engine.Step(1)) single = Mathf.Max(single, Me.transform.position.y - ground);
            Do("key Space", "wait 0.2", "key Space");
            for (int i = 0; i < 60; i++, Engine.Step(1)) twice = Mathf.Max(twice, Me.transform.position.y - ground);
            Assert.True(single > 1f && twice > single + 0.5f, $"jump {single}, double jump {twice}");
        }

        [Fact]
        public void Job08_WeaponsSwitchFireReload()
        {
            Boot();
            EnterRoom(hero: "Sniper");
            // The Sniper starts on the 5-round weapon. Scroll 1 selects the 30-round one, mouse 0
            // 0 fires once, R refills within 1.6 s, key 3 picks the 12-round weapon, and scroll -1
            // steps back.
            Assert.Equal("5 / 5", Texts("AmmoText").Single());
            Do("scroll 1");
            Assert.Equal("30 / 30", Texts("AmmoText").Single());
            Do("mouse 0 0");
            Assert.Equal("29 / 30", Texts("AmmoText").Single());
            Do("key R", "wait 1.6");
            Assert.Equal("30 / 30", Texts("AmmoText").Single());
            Do("key 3");
            Assert.Equal("12 / 12", Texts("AmmoText").Single());
            Do("scroll -1");
            Assert.Equal("30 / 30", Texts("AmmoText").Single());
        }

        [Fact]
        public void Job09_HitscanFlameBurns()
        {
            Boot();
            EnterRoom();
            // Bot1 stands four metres ahead; 0.2 s of fire must hurt it but leave it between 1 and
            // 199.
            Enemy bot = Bot("Red", 0, Ahead(4f));
            Do("aim Bot1", "mouse 0 0.2");
            int afterFire = bot.GetCurrentHealth();
            Assert.InRange(afterFire, 1, 199);
            Assert.Contains(Object.FindObjectsOfType<DamageNumbersPro.DamageNumber>(), n => n.name == "DamageNumber(Clone)");
            // Over the next 1.1 s the burn must take at least 10 more.
            Do("wait 1.1");
            Assert.True(bot.GetCurrentHealth() <= afterFire - 10, "burning ticks on");
        }

        [Fact]
        public void Job10_RocketAndHealingOrb()
        {
            Boot();
            EnterRoom();
            Enemy bot = Bot("Red", 0, Ahead(6f));
            // One shot from the second weapon at six metres must leave the Pyro bot between 130
            // and 199.
            Do("key 2", "aim Bot1", "mouse 0 0", "wait 0.5");
            Assert.InRange(bot.GetCurrentHealth(), 130, 199);

            Boot();
            EnterRoom(hero: "Medic");
            Enemy red = Bot("Red", 2, Ahead(5f));
            // The Sniper bot's shot takes the Medic from 150 to 110. The Medic's second weapon
            // must then damage the bot below 125 and bring the Medic to 125.
            Do("botfire Bot1 " + MyName);
            Assert.Equal(110, Me.GetCurrentHealth());
            Do("key 2", "aim Bot1", "mouse 0 0", "wait 0.5");
            Assert.True(red.GetCurrentHealth() < 125);
            Assert.Equal(125, Me.GetCurrentHealth());
            Assert.Contains(Object.FindObjectsOfType<DamageNumbersPro.DamageNumber>(), n => n.name == "DamageNumber(Clone)");
        }

        [Fact]
        public void Job11_HealingRay()
        {
            Boot();
            EnterRoom(hero: "Medic");
            Enemy mate = Bot("Blue", 0, Ahead(5f));
            Enemy red = Bot("Red", 2, Ahead(20f));
            // Bot2, a Red Sniper, hurts Bot1 first so there is health to restore; 2.5 s of the ray
            // at 5 m must leave Bot1 at 180.
            Do("botfire Bot2 Bot1", "aim Bot1", "mouse 0 2.5");
            Assert.Equal(180, mate.GetCurrentHealth());
            // Moved 20 m ahead, the same 2.5 s must change nothing.
            mate.transform.position = Ahead(20f);
            Do("aim Bot1", "mouse 0 2.5");
            Assert.Equal(180, mate.GetCurrentHealth());

            // The teammate is put two metres past the nearest Cover, on the far side from the
            // player, so the ray must not heal through it.
            Transform cover = Object.FindObjectsOfType<Transform>().Where(t => t.name == "Cover")
                .OrderBy(t => Vector3.Distance(t.position, Me.transform.position)).First();
            Vector3 behind = cover.position - Me.transform.position;
            behind.y = 0f;
            mate.transform.position = Me.transform.position + behind + behind.normalized * 2f;
            Do("aim Bot1", "mouse 0 2.5");
            Assert.Equal(180, mate.GetCurrentHealth());
        }

        [Fact]
        public void Job12_SniperScope()
        {
            Boot();
            EnterRoom(hero: "Sniper");
            float fov = Camera.main.fieldOfView;
            // The asserts right after the right-button hold see the scope: overlay shown, FOV 20
            // and 50 to 53 percent charge. 0.1 s later both are back.
            Do("mouse 1 1");
            Assert.True(Shown(Ui.ScopeOverlay));
            Assert.Equal(20f, Camera.main.fieldOfView);
            Assert.Matches("^5[0-3]%$", Texts("ScopeProgressText").Single());
            Do("wait 0.1");
            Assert.False(Shown(Ui.ScopeOverlay));
            Assert.Equal(fov, Camera.main.fieldOfView);
        }

        [Fact]
        public void Job13_DeathKillerViewRespawn()
        {
            Boot();
            EnterRoom(hero: "Sniper");
            // Four shots from Bot1, 1.3 s apart, kill the player, and the kill panel names Bot1 at
            // its full 125.
            Bot("Red", 2, Ahead(5f));
            Enemy mate = Bot("Blue", 0);
            BotFires("Bot1", MyName, 4);
            Assert.True(Shown(Ui.InfoKill));
            Assert.Equal("Bot1", Texts("KillerName").Single());
            Assert.Equal("125", Texts("KillerHealth").Single());
            // After 3.1 s, each click moves the death view to another player; after the fourth it
            // is on Bot2, the Blue teammate, with the camera within 6 m.
            Do("wait 3.1", "mouse 0 0", "wait 0.1", "mouse 0 0", "wait 0.1", "mouse 0 0", "wait 0.1", "mouse 0 0");
            Assert.Equal("Bot2", Texts("KillerName").Single());
            Assert.True(Vector3.Distance(OrbitalCamera.Instance.transform.position, mate.transform.position) < 6f, "the view is back on the teammate");
            // After the rest of the respawn delay, the player is back at 125 health on the Blue
            // side.
            Engine.Wait(GeneralFunc.Instance.Const.TimeDelaySpawnPlayer - 2.9f);
            Assert.False(Shown(Ui.InfoKill));
            Assert.Equal(125, Me.GetCurrentHealth());
            Assert.True(Me.transform.position.z < -20f);
            Do("hold Tab 0.1");
            // Only one of the three listed players, the last row, has a point.
            Assert.Equal(new[] { "0", "0", "1" }, Texts("Score"));
        }

        [Fact]
        public void Job14_Scoreboard()
        {
            Boot();
            // Set before joining so the scoreboard shows level 26 for the player, while bots show
            // 1.
            YG.YG2.saves.PlayerLevel = 26;
            EnterRoom();
            Bot("Red", 2, Ahead(5f));
            Bot("Blue", 2, Ahead(1f));
            // Bot2, a Blue Sniper, kills Bot1 with four shots and so scores 1.
            BotFires("Bot2", "Bot1", 4);
            Do("hold Tab 0.1");
            Assert.True(Shown(Ui.PlayerList));
            Assert.Equal(new[] { "2 PLAYERS", "1 PLAYER" }, Texts("LeftCount").Concat(Texts("RightCount")));
            // Bot2, with its kill, is listed before the player within Blue.
            Assert.Equal(new[] { "Bot2", MyName, "Bot1" }, Texts("Name"));
            Assert.Equal(new[] { "1", "26", "1" }, Texts("Level"));
            Assert.Equal(new[] { "1", "0", "0" }, Texts("Score"));
            // The board stays up only while Tab is held.
            Do("wait 0.1");
            Assert.False(Shown(Ui.PlayerList));
        }

        [Fact]
        public void Job15_KingOfTheHill()
        {
            Boot();
            JoinRoom();
            Do("click BlueButton", "click Pyro", "click GoButton");
            // Just after Go the prepare timer shows one to five seconds; the five-second wait lets
            // it run out.
            Assert.Matches("^00:0[1-5]$", Texts("PrepareTime").Single());
            Do("wait 5");
            // Each round spends 5.5 + 2 + 18 = 25.5 s on the hill, the same wait WinKingOfTheHill
            // uses. Only Blue's timer runs down, while Red's rests at 20 s.
            for (int round = 1; round <= 2; round++)
            {
                WalkTo("Hill");
                Do("wait 5.5");
                Assert.Equal("1", Texts("HillPlayersBlue").Single());
                float ours = Seconds("OurTime");
                Do("wait 2");
                Assert.True(Seconds("OurTime") < ours, "the holder's timer counts down");
                Assert.Equal(20f, Seconds("TheirTime"));
                Do("wait 18");
                Assert.Equal(round.ToString(), Texts("BlueRounds").Single());
                Do("wait 10.5");
            }
            // After two won rounds, the map vote view's canvas is enabled.
            Assert.True(Object.FindObjectOfType<MatchViewVoteManager>().GetComponent<Canvas>().enabled);
        }

        [Fact]
        public void Job16_PointCapture()
        {
            Boot();
            EnterRoom("Point Capture");
            // Four of the five point labels read locked at the start.
            Assert.Equal(new[] { "locked", "locked", "locked", "locked" }, Texts("Point1Locked").Concat(Texts("Point2Locked"))
                .Concat(Texts("Point3Locked")).Concat(Texts("Point4Locked")).Concat(Texts("Point5Locked")));
            // Capturing Point3 unlocks Point4, and the capture time must stay above its earlier
            // value less 2 s, although 5.5 s passed.
            float left = Seconds("CaptureTime");
            WalkTo("Point3");
            Do("wait 5.5");
            Assert.Empty(Texts("Point4Locked"));
            Assert.True(Seconds("CaptureTime") > left - 2f, "a capture adds time");
            // Taking Point4 locks Point3 again, and Point5 then gives Blue the round.
            WalkTo("Point4");
            Do("wait 5.5");
            Assert.Single(Texts("Point3Locked"));
            WalkTo("Point5");
            Do("wait 4");
            Assert.Equal("1", Texts("BlueRounds").Single());
            // The next 51.5 s with no capture must end a round as a draw: the draw message is
            // logged exactly once, and rounds stay 1 to 0.
            int from = Said.Length;
            Do("wait 10.5", "wait 41");
            Assert.Single(Regex.Matches(Said.Substring(from), "Ничья"));
            Assert.Equal(new[] { "1", "0", "Draw" },
                new[] { "BlueRounds", "RedRounds", "RoundWinner" }.Select(n => Texts(n).Single()));

            // A Red bot captures from the other side. After Point3 and 3.5 s at Point2, Point1 is
            // still locked, and 2 s more unlock it.
            Boot();
            EnterRoom("Point Capture");
            Bot("Red", 0);
            Do("botgo Bot1 Point3", "wait 5.5", "botgo Bot1 Point2", "wait 3.5");
            Assert.Single(Texts("Point1Locked"));
            Do("wait 2");
            Assert.Empty(Texts("Point1Locked"));
        }

        [Fact]
        public void Job17_MapVoteAndNextGame()
        {
            Boot();
            EnterRoom();
            Enemy red = Bot("Red", 2, Ahead(4f));
            // Three seconds of fire kill the Red Sniper before the game is won.
            Do("aim Bot1", "mouse 0 3");
            Assert.True(red.IsDead.Value);
            WinKingOfTheHill();
            Assert.Contains("button VoteButton \"Terminal\"", Show());
            Assert.Matches("^(20|19)$", Texts("MapVoteTimer").Single());
            // Building gets the vote; the second click runs through Commands.Execute so that its
            // refusal does not fail Do, and the tally shows one vote.
            Do("click Building");
            Commands.Execute("click Terminal");
            Assert.Equal(new[] { "0", "1", "0" }, Texts("MapVotes"));
            int from = Said.Length;
            // Once the 20 s vote ends, the next game loads Building, initialises health at 200
            // once, hides the vote view and restarts scores at 0.
            Do("wait 20");
            Assert.Single(Regex.Matches(Said.Substring(from), "Server_InitHealth: 200"));
            Assert.Equal(MatchMapType.Building, GameLoopManager.Instance.GetCurrentMap().Type);
            Assert.False(Object.FindObjectOfType<MatchViewVoteManager>().GetComponent<Canvas>().enabled);
            Do("hold Tab 0.1");
            Assert.Equal(new[] { "0", "0" }, Texts("Score"));
        }

        [Fact]
        public void Job18_PlayerRankAfterGame()
        {
            Boot();
            // The nickname set before joining must come back from the save file after the restart.
            Do("click SettingsButton", "type NicknameField Neo", "click SettingsBackButton");
            EnterRoom(hero: "Sniper");
            Enemy red = Bot("Red", 2, Ahead(4f));
            Do("aim Bot1", "mouse 0 0", "wait 1.3", "mouse 0 0", "wait 1.3", "mouse 0 0", "wait 1.3", "mouse 0 0");
            Assert.True(red.IsDead.Value);
            WinKingOfTheHill();
            Do("wait 1");
            // The won game with one kill shows +20 XP and writes it to the save slot; after the
            // restart the rank panel reads 20 XP and Neo.
            Assert.Equal("+20", Texts("RankAddedXP").Single());
            Assert.Equal(20, YG.YG2.saves.PlayerXP);
            Boot(restart: true);
            Assert.Equal("20", Texts("RankXP").First());
            Assert.Equal("Neo", Texts("RankName").First());
        }

        [Fact]
        public void Job20_ChangeTeamInGame()
        {
            Boot();
            EnterRoom();
            // M reopens team choice mid-game, and picking Red respawns the player above z 20.
            Do("key M");
            Assert.True(Shown(Ui.ChoseTeam));
            Do("click RedButton", "click Pyro", "click GoButton", "wait 3.5");
            Assert.Equal(TeamType.Red, Me.GetTeam());
            Assert.True(Me.transform.position.z > 20f);
            // The counts show that the player left Blue for Red.
            Do("key M", "wait 0.5");
            Assert.Equal(new[] { "0", "1" }, Texts("BlueCount").Concat(Texts("RedCount")));
        }

        [Fact]
        public void Job21_ChangeHeroInGame()
        {
            Boot();
            EnterRoom();
            // Comma reopens hero choice, and the Medic then comes in with 150 health.
            Do("key Comma");
            Assert.True(Shown(Ui.Character));
            Do("click Medic", "click GoButton", "wait 3.5");
            Assert.Equal(150, Me.GetCurrentHealth());
            // After two seconds of moving, Comma no longer opens the panel.
            Do("move 0 1 2", "key Comma");
            Assert.False(Shown(Ui.Character));
            // After the change, the team list's portraits must include the Medic.
            Do("key M", "click RedButton");
            Assert.Contains(Object.FindObjectOfType<PlayerInfoTabCollector>().GetComponentsInChildren<UnityEngine.UI.Image>(),
                i => i.sprite != null && i.sprite.name == "MedicPortrait");
        }

        [Fact]
        public void Job22_TeammateHover()
        {
            Boot();
            EnterRoom();
            Enemy mate = Bot("Blue", 1, Ahead(5f));
            // Aiming at the Blue Medic for 0.6 s shows its name and 150/150.
            Do("aim Bot1", "wait 0.6");
            Assert.Equal("Bot1", Texts("HoverName").Single());
            Assert.Equal("150/150", Texts("HoverHealthText").Single());
            // An enemy three metres to the side shows no hover info. An enemy five metres straight
            // behind the teammate does not take the hover.
            Bot("Red", 0, Ahead(5f) + Me.transform.rotation * Vector3.right * 3f);
            Do("aim Bot2", "wait 0.6");
            Assert.Empty(Texts("HoverName"));
            Do("aim Bot1", "wait 0.6");
            Assert.Equal("Bot1", Texts("HoverName").Single());
            Bot("Red", 0, mate.transform.position + (mate.transform.position - Me.transform.position).normalized * 5f);
            Do("aim Bot1", "wait 0.6");
            Assert.Equal("Bot1", Texts("HoverName").Single());
        }

        [Fact]
        public void Job23_QuitRoom()
        {
            Boot();
            EnterRoom();
            // P then QuitButton leaves the room: Start shows, MainGame hides, and the game loop
            // instance is gone.
            Do("key P");
            Assert.True(Shown(Ui.Quit));
            Do("click QuitButton", "wait 0.5");
            Assert.True(Shown(Ui.Start));
            Assert.False(Shown(Ui.MainGame));
            Assert.True(GameLoopManager.Instance == null);
        }

        [Fact]
        public void Job24_Chat()
        {
            Boot();
            EnterRoom();
            // The second Send with the field emptied adds nothing: exactly one message reads the
            // nickname, " : " and the text.
            Do("click ChatButton", "type ChatField hello", "click SendButton", "click SendButton");
            Assert.Matches("^Player[0-9]{4} : hello$", Texts("ChatMessage(Clone)").Single());
            Assert.Equal("", Ui.MainGame.GetComponentInChildren<UnityEngine.UI.InputField>().text);
            Do("click ChatButton");
            Assert.DoesNotContain("ChatField", Show());
        }

        [Fact]
        public void Job25_SmallComponentsInScenes()
        {
            Boot();
            // The same InterfaceManager must outlive the move into the room, and the cursor goes
            // from free to locked.
            InterfaceManager ui = Ui;
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            EnterRoom();
            Assert.Same(ui, Ui);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            // An active Paw transform must turn within half a second.
            Transform paw = Object.FindObjectsOfType<Transform>().First(t => t.name == "Paw" && t.gameObject.activeInHierarchy);
            Quaternion turn = paw.rotation;
            Do("wait 0.5");
            Assert.NotEqual(turn, paw.rotation);

            Bot("Red", 0, Ahead(6f));
            // The other player's nickname canvas must face the camera within about 26 degrees,
            // since the dot product is above 0.9.
            Transform label = Object.FindObjectsOfType<Canvas>().First(c => c.name == "Nickname" && !c.transform.root.GetComponentInChildren<Enemy>().IsOwner).transform;
            Assert.True(Vector3.Dot(label.rotation * Vector3.forward, (Camera.main.transform.position - label.position).normalized) > 0.9f);
            Do("key 2", "aim Bot1", "mouse 0 0", "wait 0.3");
            // The hit effect is one reused GameObject: inactive 0.9 s after the shot and active
            // again after the next.
            GameObject hit = Object.FindObjectsOfType<ParticleSystem>().Single(p => p.name == "ExplosionHit(Clone)").gameObject;
            Do("wait 0.6");
            Assert.False(hit.activeSelf);
            Do("mouse 0 0", "wait 0.3");
            Assert.True(hit.activeSelf);

            // Opening the quit panel frees the cursor again.
            Do("key P");
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
        }
    }
}
