/*
 * Builds each hero weapon as a prefab in three layers. Shooter makes the networked object with its
 * animator, hand points, muzzle and base stats. Gun adds the magazine, the muzzle flash and the
 * shot sound for hitscan weapons. Launcher adds a projectile prefab and a pooled hit-particle
 * prefab. Gun reads _targetStartBullet back after Shooter has set it, and Flamethrower reads
 * _muzzleParticle back after Gun has set it, so each layer must run before the one reading from
 * it.
 */
using FishNet.Component.Animating;
using FishNet.Object;
using Game.Weapons;
using Game.Weapons.Projectile;
using Game.Weapons.Shooting;
using Game.Weapons.Shooting.Raycast;
using General;
using Stubs;
using UnityEngine;
using static Start.Parts;
using static Start.UiBuilder;

namespace Start
{
    /// <summary>
    /// The weapon prefabs of the heroes, each a network object the player's WeaponHandler spawns, and
    /// the projectiles and pooled hit particles they use.
    /// </summary>
    public static class Weapons
    {
        public static Weapon Flamethrower()
        {
            // The MuzzleFlash that Gun creates is a single 0.1-second burst, with loop off.
            var gun = Gun<RaycastGun_Fire>("Flamethrower", new Vector2Int(4, 7), 0.1f, 100);
            // The flame burns on while the trigger is held.
            var flame = ((ParticleSystem)Inspector.Get(gun, "_muzzleParticle")).main;
            // MainModule is a struct wrapper, but setting loop on the copy writes through to the
            // particle system.
            flame.loop = true;
            return Set(gun, ("_effectToApply", EffectType.Burning));
        }

        public static Weapon RocketLauncher()
        {
            var rocket = Projectile<ExplosiveProjectile>("Rocket", 25f);
            Set(rocket,
                ("_overlapSettings", Set(new OverlapSettings(), ("_point", rocket.transform))),
                ("_usePush", true));

            // The rocket's hit prefab is named ExplosionHit, and the same name is used for its
            // sound clip in HitParticles.
            return Launcher<ProjectileWeapon>("RocketLauncher", new Vector2Int(50, 71), 0.8f, rocket, "ExplosionHit");
        }

        public static Weapon HealingRay()
        {
            // The healing particles and the force-field target sit under the weapon's root, not
            // under the muzzle like MuzzleFlash.
            var ray = Gun<RaycastGun_HealingRay>("HealingRay", new Vector2Int(0, 0), 0.1f, 30);
            return Set(ray,
                ("_ammoPerShot", 0),
                ("_healingValue", 10),
                ("_healingMaxDistance", 12f),
                ("_healingParticle", Particles("HealingBeam", ray.transform)),
                ("_healingParticleForceFieldTarget", Parts.Add<ParticleSystemForceField>("HealingTarget", ray.transform)));
        }

        public static Weapon HealingOrbLauncher()
        {
            var orb = Projectile<ProjectileCollisionScan_Healing>("HealingOrb", 15f);
            Set(orb, ("_healing", 15));

            return Launcher<ProjectileWeapon_Healing>("HealingOrbLauncher", new Vector2Int(20, 31), 0.6f, orb, "HealingHit");
        }

        public static Weapon ScopedRifle()
        {
            // Only this rifle and the pistol set _reloadTime; the other weapons keep the
            // component's own value.
            var rifle = Gun<RaycastGun_Scope>("ScopedRifle", new Vector2Int(40, 41), 1.2f, 5);
            return Set(rifle,
                ("_scopeFOV", 20f),
                ("_minDamage", 40),
                ("_maxDamage", 150),
                ("_reloadTime", 2f));
        }

        public static Weapon Pistol()
        {
            return Set(Gun<RaycastGun>("Pistol", new Vector2Int(10, 16), 0.25f, 12), ("_reloadTime", 1.2f));
        }

        public static Weapon SubmachineGun()
        {
            return Gun<RaycastGun>("SubmachineGun", new Vector2Int(6, 10), 0.1f, 30);
        }

        /// <summary>
        /// A hitscan gun: magazine, muzzle with its flash and the sound of the shot.
        /// </summary>
        private static T Gun<T>(string name, Vector2Int damage, float fireRate, int maxAmmo) where T : RaycastGun
        {
            // The cast with as gives null if the field does not hold a Transform.
            T gun = Shooter<T>(name, damage, fireRate);
            Transform muzzle = Inspector.Get(gun, "_targetStartBullet") as Transform;

            // _muzzle and _targetStartBullet hold the same Transform. For "Pistol", the
            // AudioSource's clip and the separate _fireClip are two AudioClip instances, both
            // named "PistolShot".
            return Set(gun,
                ("_maxAmmo", maxAmmo),
                ("_muzzle", muzzle),
                ("_muzzleParticle", Particles("MuzzleFlash", muzzle, false, 0.1f)),
                ("_fireAudio", Audio(gun.gameObject, name + "Shot")),
                ("_fireClip", new AudioClip(name + "Shot", 0.2f)));
        }

        /// <summary>
        /// A projectile weapon: its projectile and the pooled particles of the projectile's hit.
        /// </summary>
        private static T Launcher<T>(string name, Vector2Int damage, float fireRate, Projectile projectile, string hit)
            where T : ProjectileWeapon
        {
            // The hit prefab passes through a new ParticleConfig's _hit field; each launcher makes
            // its own config.
            return Set(Shooter<T>(name, damage, fireRate),
                ("_projectilePrefab", projectile),
                ("_particleConfig", Set(new ParticleConfig(), ("_hit", HitParticles(hit)))));
        }

        /// <summary>
        /// A weapon that shoots from its muzzle where the owner's camera looks.
        /// </summary>
        private static T Shooter<T>(string name, Vector2Int damage, float fireRate) where T : WeaponShooting
        {
            GameObject prefab = Engine.Prefab(name);
            prefab.AddComponent<NetworkObject>();
            // The Animator is added inside the Set call, so it joins the prefab after the
            // NetworkAnimator and before the weapon component.
            var animator = prefab.AddComponent<NetworkAnimator>();
            Set(animator, ("_animator", prefab.AddComponent<Animator>()));
            T weapon = prefab.AddComponent<T>();

            // These three-argument Node calls resolve to Parts.Node, so the hand and muzzle points
            // are plain transforms. Their offsets are local: left hand (-0.1, -0.05, 0.3), right
            // hand (0.05, -0.1, 0), muzzle 0.6 forward and 0.05 up.
            return Set(weapon,
                ("_sprite", Sprite(name)),
                ("_pointLeftArm", Node("LeftHand", prefab.transform, new Vector3(-0.1f, -0.05f, 0.3f)).transform),
                ("_pointRightArm", Node("RightHand", prefab.transform, new Vector3(0.05f, -0.1f, 0f)).transform),
                ("_targetStartBullet", Node("Muzzle", prefab.transform, new Vector3(0f, 0.05f, 0.6f)).transform),
                ("_networkAnimator", animator),
                ("_damage", damage),
                ("_fireRate", fireRate));
        }

        /// <summary>
        /// A pooled projectile: a small solid sphere that flies until it touches something.
        /// </summary>
        private static T Projectile<T>(string name, float speed) where T : Projectile
        {
            GameObject prefab = Engine.Prefab(name);
            T projectile = prefab.AddComponent<T>();
            // The sphere's radius of 0.2 is the projectile's only collider.
            prefab.AddComponent<SphereCollider>().radius = 0.2f;

            return Set(projectile,
                ("_disposeType", ProjectileDisposeType.OnAnyCollision),
                ("_moveRate", speed),
                ("_rigidbody", prefab.GetComponent<Rigidbody>()));
        }

        /// <summary>
        /// A short particle burst with its sound, handed back to the pool when it stops.
        /// </summary>
        private static ParticleSystem HitParticles(string name)
        {
            GameObject prefab = Engine.Prefab(name);
            var particles = prefab.AddComponent<ParticleSystem>();
            var main = particles.main;
            // Each burst lasts 0.5 seconds without looping, with its sound at 0.8 volume on the
            // same object.
            main.loop = false;
            main.duration = 0.5f;
            Audio(prefab, name).volume = 0.8f;
            prefab.AddComponent<ObjectPoolReturnParticle>();
            return particles;
        }
    }
}
