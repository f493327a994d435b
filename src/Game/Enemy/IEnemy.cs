/*
 * A player that can take damage, with health, team, respawn, damage and death events, and the
 * network object weapons pass on as the shooter.
 */
using System;
using FishNet.Object;
using General;

namespace Game.Enemy
{
    public interface IEnemy : IDamageable
    {
        public event Action<int> OnEnemyDamageEvent;
        public event Action<bool> OnEnemyDeathEvent;

        public void AddHealth(int health);
        public void Respawn();
        public int GetCurrentHealth();
        public int GetMaxHealth();
        public TeamType GetTeam();
        public NetworkObject GetNetworkObject();
    }
}
