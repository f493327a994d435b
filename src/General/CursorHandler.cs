/*
 * Switches the desktop cursor between free-and-visible and locked-and-hidden and announces each
 * switch through static events; on mobile input both calls return before touching the cursor, so
 * neither event fires there.
 */
using General.Interface;
using UnityEngine;

namespace General
{
    public static class CursorHandler
    {
        public static event System.Action OnCursorEnable;
        public static event System.Action OnCursorDisable;

        public static void Enable()
        {
            if (InterfaceManager.Instance.MobileInput.Mobile)
            {
                return;
            }

            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;

            OnCursorEnable?.Invoke();
        }

        public static void Disable()
        {
            if (InterfaceManager.Instance.MobileInput.Mobile)
            {
                return;
            }

            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;

            OnCursorDisable?.Invoke();
        }
    }
}
