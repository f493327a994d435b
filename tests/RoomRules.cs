/*
 * Integration tests that boot the game, enter a room and drive it through the script-command
 * helpers imported from Play, then check health, capture points and map votes. Each test starts
 * with Boot and EnterRoom, spawns bots at positions relative to the local player, issues commands
 * through Do, and asserts on component state or on the on-screen texts. Two private helpers give
 * player-relative offsets and find capture points by name.
 */
using System.Linq;
using System.Reflection;
using FishNet.Connection;
using Game;
using Game.Enemy;
using Game.Loop;
using General;
using General.Interface;
using Stubs;
using UnityEngine;
using Xunit;
using static Tests.Play;

namespace Tests
{
    public class RoomRules
    {
        /// <summary>
        /// Turns the local player's right-hand direction into a world offset, so bot placement
        /// follows the player's facing.
        /// </summary>
        private static Vector3 Right(float metres) => Me.transform.rotation * Vector3.right * metres;

        /// <summary>
        /// Single throws unless exactly one capture point has this name.
        /// </summary>
        private static CapturePoint Point(string name) =>
            Object.FindObjectsOfType<CapturePoint>().Single(p => p.name == name);

        [Fact]
        public void DamageIsClampedAndNeverSelfInflicted()
        {
            Boot();
            EnterRoom(hero: "Sniper");
            Bot("Red", 2, Ahead(5f));
            Enemy me = Me;
            Do("botfire Bot1 " + MyName);
            // The Sniper loses 15 to one shot, so the health text shows 85.
            Assert.Equal("85", Texts("HealthText").Single());
            // The player's own network object is the damage source, so health stays at 85.
            me.ApplyDamage(new DamageData(50, me.GetNetworkObject()));
            Assert.Equal(85, me.GetCurrentHealth());
            // Healing 500 from 85 stops at 125.
            me.AddHealth(500);
            Assert.Equal(125, me.GetCurrentHealth());
        }

        [Fact]
        public void ExplosionDamageFallsWithDistanceAndHurtsShooterLess()
        {
            Boot();
            EnterRoom();
            Enemy near = Bot("Red", 0, Ahead(1.6f));
            Enemy mid = Bot("Red", 0, Ahead(1.6f) + Right(1.8f));
            Enemy far = Bot("Red", 0, Ahead(1.6f) - Right(4f));
            Do("key 2", "aim Bot1", "mouse 0 0", "wait 0.3");
            // Every target here starts at 200 health, so damage is 200 minus current health.
            int toNear = 200 - near.GetCurrentHealth(), toMid = 200 - mid.GetCurrentHealth(), toMe = 200 - Me.GetCurrentHealth();
            Assert.True(toNear > toMid && toMid > 0, $"near {toNear}, mid {toMid}");
            Assert.Equal(200, far.GetCurrentHealth());
            // The shooter takes at least 1 damage but no more than 60% of what the nearest bot
            // took.
            Assert.InRange(toMe, 1, toNear * 0.6f);
        }

        [Fact]
        public void ScopeDamageGrowsWithCharge()
        {
            Boot();
            EnterRoom(hero: "Sniper");
            Enemy a = Bot("Red", 0, Ahead(6f));
            Enemy b = Bot("Red", 0, Ahead(6f) + Right(2f));
            Do("aim Bot1", "mouse 0 0");
            // A plain click with no scope charge leaves the bot at its full 160.
            Assert.Equal(160, a.GetCurrentHealth());
            Do("wait 1", "mouse 1 1", "mouse 0 0");
            // One second of charge deals between 90 and 110.
            Assert.InRange(160 - a.GetCurrentHealth(), 90, 110);
            Do("aim Bot2", "mouse 1 2.1", "mouse 0 0");
            // A 2.1-second charge leaves the second bot at 50, which is 110 damage.
            Assert.Equal(50, b.GetCurrentHealth());
        }

        [Fact]
        public void CaptureProgressesByPlayersAndStopsWhenContested()
        {
            Boot();
            EnterRoom();
            CapturePoint hill = Point("Hill");
            WalkTo("Hill");
            float start = hill.GetCaptureData().CaptureProgress;
            Do("wait 1");
            // With one player on the hill, progress rises about 1 per second.
            Assert.InRange(hill.GetCaptureData().CaptureProgress - start, 0.9f, 1.1f);

            Bot("Red", 0);
            Do("botgo Bot1 Hill");
            float contested = hill.GetCaptureData().CaptureProgress;
            Do("wait 1");
            // A Red bot on the hill freezes progress completely.
            Assert.Equal(contested, hill.GetCaptureData().CaptureProgress);
            Assert.Equal("1", Texts("HillPlayersRed").Single());

            Bot("Blue", 0);
            Do("botgo Bot1 Spawn1", "botgo Bot2 Hill");
            float two = hill.GetCaptureData().CaptureProgress;
            Do("wait 0.5");
            // With two Blue players, progress gains about 1 in half a second, twice the
            // single-player rate.
            Assert.InRange(hill.GetCaptureData().CaptureProgress - two, 0.9f, 1.1f);
            Do("wait 2");
            Assert.Equal(TeamType.Blue, hill.ControllingTeam.Value);
        }

        [Fact]
        public void RedCaptureOpensThePointTowardBlue()
        {
            Boot();
            EnterRoom("Point Capture");
            string[] names = { "Point1", "Point2", "Point3", "Point4", "Point5" };
            bool[] Blocked() => names.Select(n => Point(n).IsBlocked.Value).ToArray();
            Assert.Equal(new[] { TeamType.Blue, TeamType.Blue, TeamType.None, TeamType.Red, TeamType.Red },
                names.Select(n => Point(n).ControllingTeam.Value));

            Bot("Red", 0);
            Do("botgo Bot1 Point3", "wait 5.2");
            Assert.Equal(TeamType.Red, Point("Point3").ControllingTeam.Value);
            // Red taking the middle point leaves Point2 and Point3 unblocked and blocks Point1,
            // Point4 and Point5.
            Assert.Equal(new[] { true, false, false, true, true }, Blocked());
        }

        [Fact]
        public void VotesAreCountedOncePerPlayerAndMostVotesWin()
        {
            Boot();
            EnterRoom();
            WinKingOfTheHill();
            NetworkConnection one = NetSim.ConnectRemoteClient(), two = NetSim.ConnectRemoteClient();
            Vote(one, MatchMapType.Trampolines);
            Vote(two, MatchMapType.Terminal);
            // The second client's later votes must not add to its count, so Trampolines is the
            // only map with two votes.
            Vote(two, MatchMapType.Trampolines);
            Vote(two, MatchMapType.None);
            Do("click Building");
            Assert.Equal(new[] { "0", "1", "2" }, Texts("MapVotes"));
            Do("wait 20");
            // After the vote period, the map with the most votes, Trampolines, becomes the current
            // map.
            Assert.Equal(MatchMapType.Trampolines, GameLoopManager.Instance.GetCurrentMap().Type);
        }

        private static void Vote(NetworkConnection voter, MatchMapType map)
        {
            // Server_AddVote is non-public, so the test calls it through reflection and passes
            // null as its second argument.
            MethodInfo add = typeof(MatchViewVoteCollector).GetMethod("Server_AddVote", BindingFlags.NonPublic | BindingFlags.Instance);
            NetSim.RunAsClient(voter, () => add.Invoke(MatchViewVoteCollector.Instance, new object[] { map, null }));
            // Advances the engine one step so the vote is handled before the next call.
            Engine.Step(1);
        }
    }
}
