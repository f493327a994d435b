using System;
using General;

namespace Game.Enemy.Effects
{
    /// <summary>
    /// A timed effect on an enemy, ticked by its EffectHandler; raises OnEndEvent once its duration has
    /// passed.
    /// </summary>
    public abstract class Effect
    {
        protected readonly EffectData _data;
        private float _time;

        public EffectType Type { get; }

        public event Action<Effect> OnEndEvent;

        protected Effect(EffectType type, EffectData data)
        {
            Type = type;
            _data = data;
        }

        public void Tick(float deltaTime)
        {
            _time += deltaTime;
            OnTick(deltaTime);

            if (_time >= _data.Duration)
                OnEndEvent?.Invoke(this);
        }

        /// <summary>
        /// Starts the duration over, as a repeated hit of the same type does.
        /// </summary>
        public void Restart()
        {
            _time = 0f;
        }

        protected abstract void OnTick(float deltaTime);
    }
}
