/*
 * Exposes one scene-wide component holding inspector-set constants and hero configs, plus helpers
 * that spawn floating numbers and pick a localized word for a player count. The static Instance is
 * set in Awake, cleared in OnDisable and, when empty, filled lazily by searching the scene, so
 * callers reach Const and Hero through it. Constants and HeroInfo are serializable containers
 * whose private fields are read through get-only properties.
 */
using UnityEngine;
using DamageNumbersPro;
using System.Collections.Generic;
using System;

namespace General
{
    public class GeneralFunc : MonoBehaviour
    {
        private static GeneralFunc _instance;
        [SerializeField] Constants _constants;
        [SerializeField] HeroInfo _hero;

        public static GeneralFunc Instance
        {
            get
            {
                // FindObjectOfType returns null when no active GeneralFunc exists, so callers can
                // still receive null here.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<GeneralFunc>();
                }

                return _instance;
            }
            private set => _instance = value;
        }
        public Constants Const => _constants;
        public HeroInfo Hero => _hero;

        private void Awake()
        {
            _instance = this;
        }

        /// <summary>
        /// Clearing the reference on disable makes the getter search the scene again instead of
        /// handing out a disabled component.
        /// </summary>
        private void OnDisable()
        {
            _instance = null;
            Instance = null;
        }

        public void SpawnNumber(Vector3 position, int number)
        {
            // Zero and negative values are rejected with a warning, so nothing is spawned for
            // them.
            if (number <= 0)
            {
                Debug.LogWarning("0 damage");
                return;
            }

            DamageNumber prefab = Const.DamageNumberPrefab;

            prefab.Spawn(position, number);
        }

        public void SpawnHealthNumber(Vector3 position, int number)
        {
            // Same guard as SpawnNumber, including the same warning text; only the prefab taken
            // from Const differs.
            if (number <= 0)
            {
                Debug.LogWarning("0 damage");
                return;
            }

            DamageNumber prefab = Const.HealthNumberPrefab;

            prefab.Spawn(position, number);
        }

        /// <summary>
        /// Returns a word with a leading space for appending after the number, in Russian when
        /// YG2.lang is "ru" and in English for any other value.
        /// </summary>
        public string GetAddable(int count)
        {
            var lang = YG.YG2.lang;

            if (count == 0)
                return lang == "ru" ? " ИГРОКОВ" : " PLAYERS";
            if (count == 1)
                return lang == "ru" ? " ИГРОК" : " PLAYER";
            // Counts 2 to 4 take the Russian paucal form, e.g. 3 in "ru" gives " ИГРОКА"; counts
            // of 5 and up and negative counts fall through to the final plural, e.g. 7 gives "
            // ИГРОКОВ", the same result as 0.
            if (count == 2 || count == 3 || count == 4)
                return lang == "ru" ? " ИГРОКА" : " PLAYERS";

            return lang == "ru" ? " ИГРОКОВ" : " PLAYERS";
        }

        /// <summary>
        /// Inspector-filled settings shared through Const; each field is private and exposed only
        /// through a read-only property.
        /// </summary>
        [Serializable]
        public class Constants
        {
            [SerializeField] DamageNumber _damageNumberPrefab;
            [SerializeField] DamageNumber _healthNumberPrefab;
            [SerializeField] MatchTypeInfos _matchTypes;
            [SerializeField] MatchMapInfos _matchMaps;
            [SerializeField] LayerMask _wallLayer;
            [SerializeField] LayerMask _layerRaycastFirstTeam;
            [SerializeField] LayerMask _layerRaycastSecondTeam;
            [SerializeField] LayerMask _searchEnemyLayer;
            [SerializeField] float _timeDelaySpawnPlayer;
            [SerializeField] Color _colorRedTeam;
            [SerializeField] Color _colorBlueTeam;
            [SerializeField] Color _colorDead;
            [SerializeField] Color _colorAlive;
            [SerializeField] Sprite _enemyIcon;
            [SerializeField] List<EffectDataList> _effects;
            [SerializeField] Sprites _sprites;

            public DamageNumber DamageNumberPrefab => _damageNumberPrefab; 
            public LayerMask WallLayer => _wallLayer; 
            public DamageNumber HealthNumberPrefab => _healthNumberPrefab; 
            public LayerMask LayerRaycastFirstTeam => _layerRaycastFirstTeam; 
            public LayerMask LayerRaycastSecondTeam => _layerRaycastSecondTeam; 
            public LayerMask SearchEnemyLayer => _searchEnemyLayer; 
            public Sprites Sprite => _sprites; 
            public List<EffectDataList> Effects => _effects; 
            public Sprite EnemyIcon => _enemyIcon; 
            public Color ColorRedTeam => _colorRedTeam; 
            public Color ColorBlueTeam => _colorBlueTeam; 
            public Color ColorDead => _colorDead; 
            public Color ColorAlive => _colorAlive; 
            public MatchTypeInfos MatchTypes => _matchTypes; 
            public MatchMapInfos MatchMaps => _matchMaps; 
            public float TimeDelaySpawnPlayer => _timeDelaySpawnPlayer;

            /// <summary>
            /// Pairs one EffectType with its EffectData; the list holds several entries, and
            /// nothing here checks for duplicate types.
            /// </summary>
            [Serializable]
            public class EffectDataList
            {
                [SerializeField] EffectType _effectType;
                [SerializeField] EffectData _effectData;

                public EffectData EffectData => _effectData;
                public EffectType EffectType => _effectType;
            }

            [Serializable]
            public class Sprites
            {
                [SerializeField] Sprite _bluePointBackground;
                [SerializeField] Sprite _yellowPointBackground;
                [SerializeField] Sprite _defaultPointBackground;

                public Sprite BluePointBackground => _bluePointBackground;
                public Sprite YellowPointBackground => _yellowPointBackground;
                public Sprite DefaultPointBackground => _defaultPointBackground;
            }
        }

        /// <summary>
        /// Wraps the HeroConfig list so it serializes as one nested inspector field reached through
        /// Hero.
        /// </summary>
        [Serializable]
        public class HeroInfo
        {
            [SerializeField] List<HeroConfig> _configs;

            public List<HeroConfig> Configs => _configs;
        }
    }
}
