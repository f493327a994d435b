/*
 * A match mode option for its button, tagged with the mode type it picks.
 */
using System;
using UnityEngine;

namespace General
{
    [Serializable]
    public class MatchTypeInfo : MatchInfo
    {
        [SerializeField] private MatchType _type;

        public MatchType Type => _type;
    }
}
