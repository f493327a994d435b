using System;
using System.Collections.Generic;
using UnityEngine;
using Weapon = Game.Weapons.Weapon;

namespace General
{
    /// <summary>
    /// A hero's weapon prefabs in slot order: main, secondary, melee.
    /// </summary>
    [Serializable]
    public class WeaponConfig
    {
        [SerializeField] private List<Weapon> _weapons;

        public List<Weapon> Weapons => _weapons;
    }
}
