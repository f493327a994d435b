/*
 * Fills the shared hero list with three hero configs, each built by Hero from names, descriptions,
 * health, movement numbers and a weapon list, with its sprites and meshes named after the English
 * name. ClientScene leaves the list empty, and the Count check makes every call after the first do
 * nothing. The order of the Add calls sets each hero's place in the list: Pyro, Medic, Sniper.
 */
using System.Collections.Generic;
using General;
using UnityEngine;
using static Start.UiBuilder;
using Weapon = Game.Weapons.Weapon;

namespace Start
{
    /// <summary>
    /// GeneralFunc's three heroes as the Inspector set them: names, descriptions, icons, health,
    /// movement and three weapons each (main, secondary, melee slot).
    /// </summary>
    public static class Heroes
    {
        /// <summary>
        /// Fills the hero list once; it lives as long as the kept interface root.
        /// </summary>
        public static void Fill(GeneralFunc.HeroInfo heroInfo)
        {
            // Any existing entry stops Fill, not only a full set of three, so a list that already
            // has entries is left as it is.
            if (heroInfo.Configs.Count > 0)
            {
                return;
            }

            // The same pistol object is the third weapon of all three heroes, so they share that
            // one Weapon instance.
            Weapon pistol = Weapons.Pistol();

            // Pyro: 200 health, ground speed 6, air speed 8, acceleration 15, no double jump, jump
            // speed 9.
            heroInfo.Configs.Add(Hero("Pyro", "Поджигатель",
                "sets enemies on fire and blows them up with rockets.",
                "поджигает врагов и взрывает их ракетами.",
                200, 6f, 8f, 15f, false, 9f,
                Weapons.Flamethrower(), Weapons.RocketLauncher(), pistol));

            // Medic is the only one of the three heroes given double jump.
            heroInfo.Configs.Add(Hero("Medic", "Медик",
                "heals teammates with a ray and healing orbs that hurt enemies.",
                "лечит союзников лучом и сферами, которые ранят врагов.",
                150, 8f, 10f, 20f, true, 10f,
                Weapons.HealingRay(), Weapons.HealingOrbLauncher(), pistol));

            // Sniper has the lowest health of the three, 125.
            heroInfo.Configs.Add(Hero("Sniper", "Снайпер",
                "a scoped rifle whose shot grows stronger while aiming.",
                "винтовка с прицелом: чем дольше прицеливание, тем сильнее выстрел.",
                125, 7f, 9f, 15f, false, 10f,
                Weapons.ScopedRifle(), Weapons.SubmachineGun(), pistol));
        }

        /// <summary>
        /// Sprites and meshes are found by the English name, so Pyro uses PyroIcon and PyroPortrait
        /// and meshes named Pyro and PyroArms; drag 0.1 and arm swing 1 are the same for every
        /// hero.
        /// </summary>
        private static HeroConfig Hero(string nameEn, string nameRu, string descriptionEn, string descriptionRu,
            int health, float speed, float airSpeed, float airAcceleration, bool doubleJump, float jump,
            params Weapon[] weapons)
        {
            return Set(new HeroConfig(),
                ("_nameEn", nameEn),
                ("_nameRu", nameRu),
                ("_descriptionEn", descriptionEn),
                ("_descriptionRu", descriptionRu),
                ("_iconShort", Sprite(nameEn + "Icon")),
                ("_iconFullEnable", Sprite(nameEn + "Portrait")),
                ("_weaponConfig", Set(new WeaponConfig(), ("_weapons", new List<Weapon>(weapons)))),
                ("_maxHealth", health),
                ("_mainMesh", new Mesh(nameEn)),
                ("_armMesh", new Mesh(nameEn + "Arms")),
                ("_maxStableMoveSpeed", speed),
                ("_maxAirMoveSpeed", airSpeed),
                ("_maxAccelerationSpeed", airAcceleration),
                ("_drag", 0.1f),
                ("_allowDoubleJump", doubleJump),
                ("_jumpUpSpeed", jump),
                ("_armSwingSpeed", 1f));
        }
    }
}
