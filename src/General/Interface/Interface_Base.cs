/*
 * Base for every UI screen: showing and hiding a screen means enabling or disabling its assigned
 * Canvas. When no canvas is assigned, Enable and Disable look one up for later calls and log an
 * error, but change nothing on that call.
 */
using UnityEngine;

namespace General.Interface
{
    public abstract class Interface_Base : MonoBehaviour
    {
        [SerializeField] protected Canvas _canvas;

        public Canvas Canvas => _canvas;

        public virtual void Enable()
        {
            if (_canvas != null)
            {
                _canvas.enabled = true;
            }
            else
            {
                // The canvas found here is used only by later calls; this call leaves the screen
                // in its current state.
                _canvas = GetComponent<Canvas>();
                Debug.LogError("Canvas не назначен в Interface_Base");
            }
        }

        /// <summary>
        /// Toggles by reading the canvas state, so subclasses' Enable/Disable overrides run as
        /// well; without a canvas it does nothing.
        /// </summary>
        public void SwitchEnable()
        {
            if (_canvas != null)
            {
                Debug.Log("SwitchEnable: " + _canvas.enabled);
                if (_canvas.enabled)
                {
                    Disable();
                }
                else
                {
                    Enable();
                }
            }
        }

        public virtual void Disable()
        {
            if (_canvas != null)
            {
                _canvas.enabled = false;
            }
            else
            {
                // Searches from the root of the hierarchy, not this object as Enable does, so it
                // may pick up a canvas belonging to another screen.
                _canvas = transform.root.GetComponentInChildren<Canvas>();
                Debug.LogError("Canvas не назначен в Interface_Base");
            }
        }

        /// <summary>
        /// Reports false when no canvas is assigned.
        /// </summary>
        public bool IsEnable()
        {
            if (_canvas != null)
            {
                Debug.Log("IsEnable: " + _canvas.enabled);
                return _canvas.enabled;
            }
            else

                return false;
        }
    }
}
