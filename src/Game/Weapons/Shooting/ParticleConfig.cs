/*
 * Inspector slot for a weapon's hit particle system.
 */
using System;
using UnityEngine;

namespace Game.Weapons.Shooting
{
    [Serializable]
    public class ParticleConfig
    {
        [SerializeField] private ParticleSystem _hit;

        public ParticleSystem Hit => _hit;
    }
}
