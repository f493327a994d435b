/*
 * Scene component describing one playable location: per-team spawn point sets, the location's mode
 * manager, its doors and camera points. GetSpawnPoint picks a random unoccupied point for a team.
 * OpenDoor and CloseDoor call every assigned door.
 */
using System.Linq;
using General;
using UnityEngine;

namespace Game.Loop
{
    public class LocationCollector : MonoBehaviour
    {
        /// <summary>
        /// Inspector pairing of a team with its candidate spawn transforms.
        /// </summary>
        [System.Serializable]
        public class LocationSpawnPoint
        {
            [SerializeField] private TeamType _teamType;
            [SerializeField] private Transform[] _spawnPoints;
            public Transform[] Points => _spawnPoints;
            public TeamType TeamType => _teamType;
        }

        [SerializeField] private LocationSpawnPoint[] _locationSpawnPoints;

        [SerializeField] private ModesManager_Base _modesManager;
        [SerializeField] private Door[] _door;
        [SerializeField] private Transform[] _cameraPoints;

        public ModesManager_Base ModesManager => _modesManager;
        public Transform[] CameraPoints => _cameraPoints;

        /// <summary>
        /// Replaces the inspector list with the active Door components on this object and its
        /// children.
        /// </summary>
        private void FindAllDoor()
        {
            _door = GetComponentsInChildren<Door>();
        }

        /// <summary>
        /// Every entry for the team is tried in turn. Its points are shuffled by sorting on random
        /// keys, and the first point is returned whose 1×1×1 box, centred one unit above it,
        /// overlaps no collider on the enemy search layer. Returns null when no entry matches or
        /// every point is blocked.
        /// </summary>
        public Transform GetSpawnPoint(TeamType teamType)
        {
            foreach (var locationSpawn in _locationSpawnPoints)
            {
                if (locationSpawn.TeamType == teamType)
                {
                    var points = locationSpawn.Points;
                    var shuffledPoints = points.OrderBy(x => Random.value).ToArray();

                    for (int i = 0; i < shuffledPoints.Length; i++)
                    {
                        Vector3 spawnPosition = shuffledPoints[i].position + Vector3.up;
                        Vector3 overlapCubeSize = Vector3.one;
                        bool hasEnemy = Physics.OverlapBox(spawnPosition, overlapCubeSize / 2, Quaternion.identity,
                            GeneralFunc.Instance.Const.SearchEnemyLayer).Length > 0;

                        if (!hasEnemy)
                        {
                            return shuffledPoints[i];
                        }
                    }
                }
            }

            
            return null;
        }

        public void OpenDoor()
        {
            // Null slots, including destroyed doors, are skipped instead of throwing.
            for (int i = 0; i < _door.Length; i++)
            {
                if (_door[i] != null)
                {
                    _door[i].Open();
                }
            }
        }

        public void CloseDoor()
        {
            for (int i = 0; i < _door.Length; i++)
            {
                if (_door[i] != null)
                {
                    _door[i].Close();
                }
            }
        }
    }
}
