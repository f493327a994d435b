using General;
using UnityEngine;

namespace Game.Loop
{
    /// <summary>
    /// Компонент области базы, содержит тип команды
    /// </summary>
    public class TriggerPlaceBase : MonoBehaviour
    {
        /// <summary>
        /// Gets the team type of this area.
        /// </summary>
        public TeamType TeamType => _teamType;

        [SerializeField] private TeamType _teamType;
    }
}
