/*
 * Resets the player's weapons; WeaponHandler refills them and redraws ammo.
 */
namespace Game.Enemy
{
    public interface IWeaponHandler
    {
        public void Respawn();
    }
}
