// Stand-in for DamageNumbersPro's DamageNumber, for the game's code only.
using UnityEngine;

namespace DamageNumbersPro
{
    /// <summary>A floating number; Spawn is called on the prefab.</summary>
    public class DamageNumber : MonoBehaviour
    {
        public float lifetime = 1f;

        /// <summary>A live copy of this prefab at the position, showing the number in the log; it is destroyed after its lifetime.</summary>
        public DamageNumber Spawn(Vector3 newPosition, float newNumber)
        {
            DamageNumber copy = Instantiate(this, newPosition, Quaternion.identity);
            Debug.Log($"Damage number {newNumber} at {newPosition} ({name})");
            Destroy(copy.gameObject, lifetime);
            return copy;
        }
    }
}
