using System;
using UnityEngine;

namespace General
{
    /// <summary>
    /// What a match option (a mode or a map) shows on its button: names in both languages and a
    /// picture.
    /// </summary>
    [Serializable]
    public abstract class MatchInfo
    {
        [SerializeField] private string _nameRu;
        [SerializeField] private string _nameEn;
        [SerializeField] private Sprite _sprite;

        public string NameRu => _nameRu;
        public string NameEn => _nameEn;
        public Sprite Sprite => _sprite;
    }
}
