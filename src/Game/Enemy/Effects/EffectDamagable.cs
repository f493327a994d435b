using FishNet.Object;
using General;

namespace Game.Enemy.Effects
{
    /// <summary>
    /// Deals the data's damage per tick to its enemy every tick interval, credited to the shooter.
    /// </summary>
    public class EffectDamagable : Effect
    {
        private readonly NetworkObject _shooter;
        private IEnemy _enemy;
        private float _tickTime;

        public EffectDamagable(EffectType type, EffectData data, NetworkObject shooter) : base(type, data)
        {
            _shooter = shooter;
        }

        public void Init(IEnemy enemy)
        {
            _enemy = enemy;
        }

        protected override void OnTick(float deltaTime)
        {
            _tickTime += deltaTime;

            if (_tickTime < _data.TickInterval)
                return;

            _tickTime -= _data.TickInterval;
            _enemy.ApplyDamage(new DamageData(_data.DamagePerTick, _shooter));
        }
    }
}
