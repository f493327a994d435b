using UnityEngine;

namespace Game.Loop
{
    /// <summary>
    /// Base gate of a map: its collider blocks the way while the gate is closed.
    /// </summary>
    public class Door : MonoBehaviour
    {
        [SerializeField] private Collider _collider;

        public void Open()
        {
            _collider.enabled = false;
        }

        public void Close()
        {
            _collider.enabled = true;
        }
    }
}
