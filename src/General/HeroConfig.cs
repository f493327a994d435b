/*
 * Holds one hero's Inspector values as read-only properties. The Ru and En pairs are chosen by
 * game language on the hero buttons, the weapon config is matched by reference when a player's
 * weapons are spawned, and the remaining values set health, meshes and movement.
 */
using System;
using UnityEngine;

namespace General
{
    /// <summary>
    /// Inspector-edited description of one hero: texts, icons, weapons, health, meshes and
    /// movement values.
    /// </summary>
    [Serializable]
    public class HeroConfig
    {
        /// <summary>
        /// Russian and English names; HeroCollectorPreview shows NameRu when the language is "ru"
        /// and NameEn otherwise.
        /// </summary>
        [SerializeField] private string _nameRu;
        [SerializeField] private string _nameEn;
        [SerializeField] private string _descriptionRu;
        [SerializeField] private string _descriptionEn;
        [SerializeField] private Sprite _iconShort;
        /// <summary>
        /// The icon shown on the hero's button in the Character panel.
        /// </summary>
        [SerializeField] private Sprite _iconFullEnable;
        /// <summary>
        /// Compared by reference in WeaponHandler.Init to find this hero's index, whose weapon
        /// prefabs the server then spawns.
        /// </summary>
        [SerializeField] private WeaponConfig _weaponConfig;
        [SerializeField] private int _maxHealth;
        [SerializeField] private Mesh _mainMesh;
        [SerializeField] private Mesh _armMesh;

        [SerializeField] private float _maxStableMoveSpeed;
        [SerializeField] private float _maxAirMoveSpeed;
        [SerializeField] private float _maxAccelerationSpeed;
        [SerializeField] private float _drag;
        [SerializeField] private bool _allowDoubleJump;
        [SerializeField] private float _jumpUpSpeed;
        [SerializeField] private float _armSwingSpeed;

        public string NameRu => _nameRu;
        public string NameEn => _nameEn;
        public string DescriptionRu => _descriptionRu;
        public string DescriptionEn => _descriptionEn;
        public Sprite IconShort => _iconShort;
        public Sprite IconFullEnable => _iconFullEnable;
        public WeaponConfig WeaponConfig => _weaponConfig;
        public int MaxHealth => _maxHealth;
        public Mesh MainMesh => _mainMesh;
        public Mesh ArmMesh => _armMesh;
        public float MaxStableMoveSpeed => _maxStableMoveSpeed;
        public float MaxAirMoveSpeed => _maxAirMoveSpeed;
        public float MaxAccelerationSpeed => _maxAccelerationSpeed;
        public float Drag => _drag;
        public bool AllowDoubleJump => _allowDoubleJump;
        public float JumpUpSpeed => _jumpUpSpeed;
        public float ArmSwingSpeed => _armSwingSpeed;
    }
}
