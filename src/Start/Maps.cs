/*
 * Builds six inactive map variants, the three maps once for each of the two modes, and returns
 * them as GameLoopManager.MapList entries. Map lays out the floor and walls from the two
 * constants, then Base builds both team ends with their area trigger, gate door and spawn points.
 * The mode then adds either one central hill or five capture points. A LocationCollector on the
 * map root ties spawns, mode manager, doors and camera points together, and each MapList entry
 * records its map type, mode and that collector.
 */
using System.Collections.Generic;
using FishNet.Object;
using Game.Loop;
using General;
using LorvoTo;
using UnityEngine;
using static Start.Parts;
using static Start.UiBuilder;

namespace Start
{
    /// <summary>
    /// The room's maps: each of the three maps once for each offered mode, inactive until
    /// GameLoopManager enables the one the room plays. A map is a walled hall along z: the blue base
    /// at its -z end, the red base at its +z end, each behind a gate, the arena between them with the
    /// mode's capture points. Times are short enough to play a game through.
    /// </summary>
    public static class Maps
    {
        /// <summary>
        /// HalfWidth 15 makes every hall 30 wide; BaseDepth 18 is the length of each base between
        /// its gate and its end wall.
        /// </summary>
        private const float HalfWidth = 15f;
        private const float BaseDepth = 18f;

        /// <summary>
        /// Walls, gates and cover all go on this layer, looked up once when the class is first
        /// used.
        /// </summary>
        private static readonly int WallLayer = LayerMask.NameToLayer("Wall");

        public static GameLoopManager.MapList[] Build()
        {
            var maps = new List<GameLoopManager.MapList>();

            // King of the Hill comes first, so entries 0 to 2 are its maps and 3 to 5 Point
            // Capture's, each in the order Terminal, Building, Trampolines.
            foreach (MatchType mode in new[] { MatchType.KingOfTheHill, MatchType.PointCapture })
            {
                // The number is the arena's half-length: 40 between the gates for Terminal, 48 for
                // Building, 36 for Trampolines.
                maps.Add(Map(MatchMapType.Terminal, mode, 20f));
                maps.Add(Map(MatchMapType.Building, mode, 24f));
                maps.Add(Map(MatchMapType.Trampolines, mode, 18f));
            }

            return maps.ToArray();
        }

        /// <summary>
        /// arena is the half-length of the arena between the two gates.
        /// </summary>
        private static GameLoopManager.MapList Map(MatchMapType type, MatchType mode, float arena)
        {
            GameObject map = Parts.Node(type + " (" + mode + ")", null);
            map.SetActive(false);
            Transform root = map.transform;
            // end is the distance from the centre to each end wall: Terminal gives 20 + 18 = 38,
            // so its floor is 30 by 76.
            float end = arena + BaseDepth;

            Box("Floor", root, new Vector3(0f, -0.5f, 0f), new Vector3(HalfWidth * 2f, 1f, end * 2f));
            // Walls are 1 thick and centred half a unit outside the floor edge, so their inner
            // faces line up with it; they are 6 high, centred at 3.
            Box("WallLeft", root, new Vector3(-HalfWidth - 0.5f, 3f, 0f), new Vector3(1f, 6f, end * 2f), WallLayer);
            Box("WallRight", root, new Vector3(HalfWidth + 0.5f, 3f, 0f), new Vector3(1f, 6f, end * 2f), WallLayer);
            Box("WallBlue", root, new Vector3(0f, 3f, -end - 0.5f), new Vector3(HalfWidth * 2f, 6f, 1f), WallLayer);
            Box("WallRed", root, new Vector3(0f, 3f, end + 0.5f), new Vector3(HalfWidth * 2f, 6f, 1f), WallLayer);

            var blue = Base(TeamType.Blue, -1f, root, arena, out Door blueDoor);
            var red = Base(TeamType.Red, 1f, root, arena, out Door redDoor);

            var cameraPoints = new[]
            {
                CameraPoint("CameraOverview", root, new Vector3(HalfWidth, 14f, 0f)),
                CameraPoint("CameraBlue", root, new Vector3(0f, 12f, -end)),
                CameraPoint("CameraRed", root, new Vector3(0f, 12f, end)),
            };

            // The mode decides the manager: one hill for King of the Hill, a chain of points for
            // Point Capture.
            ModesManager_Base modes = mode == MatchType.KingOfTheHill ? KingOfTheHill(root) : PointCapture(root, arena);

            var location = Set(map.AddComponent<LocationCollector>(),
                ("_locationSpawnPoints", new[] { blue, red }),
                ("_modesManager", modes),
                ("_door", new[] { blueDoor, redDoor }),
                ("_cameraPoints", cameraPoints));

            return Set(new GameLoopManager.MapList(),
                ("_mapType", type),
                ("_matchTypeInfo", mode),
                ("_map", map),
                ("_locationSpawnPoints", location));
        }

        /// <summary>
        /// A team's base at one end (side -1 blue, +1 red): its area, its gate, a pillar to take cover
        /// behind and its spawn points.
        /// </summary>
        private static LocationCollector.LocationSpawnPoint Base(TeamType team, float side, Transform parent, float arena, out Door door)
        {
            Transform area = Parts.Node(team + "Base", parent).transform;
            // middle is the base's centre along z: for Terminal blue, -1 * (20 + 9) = -29, so the
            // base spans -38 to -20, from end wall to gate.
            float middle = side * (arena + BaseDepth / 2f);

            // The base area is a trigger filling the whole base, and TriggerPlaceBase on it
            // records which team it belongs to.
            var trigger = Box("BaseArea", area, new Vector3(0f, 2f, middle), new Vector3(HalfWidth * 2f, 4f, BaseDepth), 0, true);
            Set(trigger.gameObject.AddComponent<TriggerPlaceBase>(), ("_teamType", team));

            var gate = Box("Gate", area, new Vector3(0f, 3f, side * arena), new Vector3(HalfWidth * 2f, 6f, 1f), WallLayer);
            Box("Cover", area, new Vector3(9f, 1.5f, middle), new Vector3(2f, 3f, 2f), WallLayer);
            // The gate's own collider is handed to the Door.
            door = Set(gate.gameObject.AddComponent<Door>(), ("_collider", gate));

            // Feet on the floor: the player's origin stands 0.57 above it.
            var points = new List<Transform>();
            for (int row = 0; row < 2; row++)
            {
                for (int x = 0; x < 4; x++)
                {
                    // x gives -4.5, -1.5, 1.5 and 4.5; row 1 sits 4 further from the arena, so the
                    // Terminal blue spawns are at z -29 and -33, named Spawn1 to Spawn8.
                    var position = new Vector3((x - 1.5f) * 3f, 0.57f, middle + side * row * 4f);
                    points.Add(Node("Spawn" + (points.Count + 1), area, position).transform);
                }
            }

            return Set(new LocationCollector.LocationSpawnPoint(), ("_teamType", team), ("_spawnPoints", points.ToArray()));
        }

        private static Transform CameraPoint(string name, Transform parent, Vector3 position)
        {
            Transform point = Node(name, parent, position).transform;
            // LookRotation(-position) aims each camera from its spot towards the coordinate
            // origin, the arena centre as long as the map root sits at the world origin unrotated.
            point.rotation = Quaternion.LookRotation(-position);
            return point;
        }

        private static KingOfTheHillManager KingOfTheHill(Transform parent)
        {
            GameObject node = Parts.Node("KingOfTheHill", parent);
            node.AddComponent<NetworkObject>();
            var manager = node.AddComponent<KingOfTheHillManager>();

            // The hill is the one capture point, placed at the arena centre.
            return Set(manager,
                ("_timePrepare", 5f),
                ("_timeWaitBtwRound", 5f),
                ("_countRound", 2),
                ("_timeToWin", 20f),
                ("_capturePoint", Point("Hill", node.transform, Vector3.zero)));
        }

        /// <summary>
        /// The chain of five points from the blue base to the red one; the middle one opens first.
        /// </summary>
        private static MultiCaptureManager PointCapture(Transform parent, float arena)
        {
            GameObject node = Parts.Node("PointCapture", parent);
            node.AddComponent<NetworkObject>();
            var manager = node.AddComponent<MultiCaptureManager>();
            // step = 0.4 * arena keeps the outer points inside the gates: Terminal's points sit at
            // -16, -8, 0, 8 and 16, with its gates at -20 and 20.
            float step = arena * 0.4f;

            var points = new CapturePoint[5];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = Point("Point" + (i + 1), node.transform, new Vector3(0f, 0f, (i - 2) * step));
            }

            // The two -z points go to the blue team and the two +z points to the yellow one, the
            // name used here for the red end.
            return Set(manager,
                ("_timePrepare", 5f),
                ("_timeWaitBtwRound", 5f),
                ("_countRound", 2),
                ("_timeToEnd", 40f),
                ("_blueTeamPoints", new[] { points[0], points[1] }),
                ("_centerPoint", points[2]),
                ("_yellowTeamPoints", new[] { points[3], points[4] }));
        }

        /// <summary>
        /// A capture point: its trigger volume, the paw that shows the owner's colour and the
        /// particles of each state.
        /// </summary>
        private static CapturePoint Point(string name, Transform parent, Vector3 position)
        {
            GameObject node = Node(name, parent, position);
            var point = node.AddComponent<CapturePoint>();

            // The trigger is an 8 by 8 box, 4 high, standing on the point.
            var trigger = Box("Trigger", node.transform, new Vector3(0f, 2f, 0f), new Vector3(8f, 4f, 8f), 0, true);
            var paw = Renderer<MeshRenderer>("Paw", node.transform, new Material("Paw"));
            // The paw spins at 45 as it shows the owner's colour.
            paw.gameObject.AddComponent<Rotater>().rotationSpeed = 45f;
            Transform particles = Parts.Node("Particles", node.transform).transform;

            // The blue paw colour is the same as the blue team colour in ClientScene's constants;
            // a point needs 5 to capture and keeps its node name as its point name.
            return Set(point,
                ("_paw", paw),
                ("_bluePawColor", new Color(0.2f, 0.45f, 0.95f)),
                ("_yellowPawColor", new Color(0.95f, 0.8f, 0.2f)),
                ("_blueParticles", new BlueParticles
                {
                    capture = Particles("BlueCapture", particles),
                    shield = Particles("BlueShield", particles),
                    block = Particles("BlueBlock", particles),
                }),
                ("_redParticles", new RedParticles
                {
                    capture = Particles("RedCapture", particles),
                    shield = Particles("RedShield", particles),
                    block = Particles("RedBlock", particles),
                }),
                ("_neutralParticles", new NeutralParticles { capture = Particles("NeutralCapture", particles) }),
                ("_triggerEvent", Set(trigger.gameObject.AddComponent<TriggerEvent>(), ("_collider", trigger))),
                ("_captureTime", 5f),
                ("_pointName", name));
        }
    }
}
