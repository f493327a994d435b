using System;
using UnityEngine;

namespace General
{
    /// <summary>
    /// Inspector values of one effect type: the damage dealt every tick interval, for the whole duration.
    /// </summary>
    [Serializable]
    public class EffectData
    {
        [SerializeField] private int _damagePerTick;
        [SerializeField] private float _tickInterval = 1f;
        [SerializeField] private float _duration = 3f;

        public int DamagePerTick => _damagePerTick;
        public float TickInterval => _tickInterval;
        public float Duration => _duration;
    }
}
