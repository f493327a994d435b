/*
 * A map option for its button, tagged with the map type it picks.
 */
using System;
using UnityEngine;

namespace General
{
    [Serializable]
    public class MatchMapInfo : MatchInfo
    {
        [SerializeField] private MatchMapType _type;

        public MatchMapType Type => _type;
    }
}
