/*
 * Whether the player may move and attack; WeaponHandler checks CanAttack.
 */
namespace Game.Enemy
{
    public interface IStateHandler
    {
        public bool CanMove { get; }
        public bool CanAttack { get; }
    }
}
