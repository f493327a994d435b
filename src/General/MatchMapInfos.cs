using System;
using System.Collections.Generic;
using UnityEngine;

namespace General
{
    /// <summary>
    /// The maps a player may pick when creating a room or vote for after a game.
    /// </summary>
    [Serializable]
    public class MatchMapInfos
    {
        [SerializeField] private List<MatchMapInfo> _types;

        public List<MatchMapInfo> Types => _types;
    }
}
