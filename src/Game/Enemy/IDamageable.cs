/*
 * Anything that can take a hit described by a DamageData.
 */
namespace Game.Enemy
{
    public interface IDamageable
    {
        public void ApplyDamage(DamageData damageData);
    }
}
