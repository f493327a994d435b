using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Loop
{
    /// <summary>
    /// Watches its trigger volume every frame: raises OnTriggerEnterEvent with all colliders
    /// inside when one enters, and OnTriggerExitEvent for each one that leaves.
    /// </summary>
    public class TriggerEvent : MonoBehaviour
    {
        [SerializeField] private Collider _collider;

        private readonly List<Collider> _inside = new List<Collider>();

        public event Action<Collider[]> OnTriggerEnterEvent;
        public event Action<Collider> OnTriggerExitEvent;

        private void Update()
        {
            Bounds bounds = _collider.bounds;
            Collider[] colliders = Physics.OverlapBox(bounds.center, bounds.extents, Quaternion.identity, -1);

            for (int i = _inside.Count - 1; i >= 0; i--)
            {
                Collider other = _inside[i];
                if (Array.IndexOf(colliders, other) < 0)
                {
                    _inside.RemoveAt(i);
                    OnTriggerExitEvent?.Invoke(other);
                }
            }

            bool entered = false;
            foreach (Collider other in colliders)
            {
                if (other != _collider && !_inside.Contains(other))
                {
                    _inside.Add(other);
                    entered = true;
                }
            }

            if (entered)
            {
                OnTriggerEnterEvent?.Invoke(colliders);
            }
        }

        /// <summary>
        /// Forgets colliders that were destroyed while inside.
        /// </summary>
        public void CleanupDestroyedObjects()
        {
            _inside.RemoveAll(other => other == null);
        }
    }
}
