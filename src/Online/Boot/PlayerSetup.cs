/*
 * Subscribes to the online player spawner's spawn event while enabled and unsubscribes when
 * disabled, so the handler never stays attached to the spawner after this component turns off.
 */
using FishNet.Component.Spawning;
using FishNet.Object;
using UnityEngine;

namespace Online.Boot
{
    public class PlayerSetup : NetworkBehaviour
    {
        [SerializeField] private PlayerSpawnerOnline _playerSpawnerOnline;

        private void OnEnable()
        {
            _playerSpawnerOnline.OnSpawned += OnSpawnedPlayer;
        }

        private void OnDisable()
        {
            _playerSpawnerOnline.OnSpawned -= OnSpawnedPlayer;
        }

        private void OnSpawnedPlayer(NetworkObject networkObject)
        {

        }
    }
}
