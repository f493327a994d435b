using System;
using System.Collections.Generic;
using UnityEngine;

namespace General
{
    /// <summary>
    /// The match modes a player may pick when creating a room.
    /// </summary>
    [Serializable]
    public class MatchTypeInfos
    {
        [SerializeField] private List<MatchTypeInfo> _types;

        public List<MatchTypeInfo> Types => _types;
    }
}
