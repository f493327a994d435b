using UnityEngine;

namespace KinematicCharacterControllerNetworked
{
    /// <summary>
    /// Sits on the root of every player object; the game finds the players by it.
    /// </summary>
    public class KinematicCharacterSystemNetworked : MonoBehaviour
    {
    }
}
