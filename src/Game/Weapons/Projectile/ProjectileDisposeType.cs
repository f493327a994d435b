/*
 * Whether a projectile is removed on hitting a target or anything.
 */
namespace Game.Weapons.Projectile
{
    public enum ProjectileDisposeType
    {
        OnTargetCollision,
        OnAnyCollision
    }
}
