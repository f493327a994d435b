using FishNet.Object;

namespace Game
{
    /// <summary>
    /// One hit: the damage and the player object that dealt it (null when nobody did). Damage from the
    /// target's own player is refused unless NeedApplayShooter is set.
    /// </summary>
    public struct DamageData
    {
        public int Damage;
        public NetworkObject EnemyObject;
        public bool NeedApplayShooter;

        public DamageData(int damage, NetworkObject enemyObject, bool needApplayShooter = false)
        {
            Damage = damage;
            EnemyObject = enemyObject;
            NeedApplayShooter = needApplayShooter;
        }
    }
}
