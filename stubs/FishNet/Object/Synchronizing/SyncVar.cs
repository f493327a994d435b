// Stand-in for FishNet's SyncVar<T>, for the game's code only.
using System.Collections.Generic;

namespace FishNet.Object.Synchronizing
{
    /// <summary>One value shared by server and client; a change raises OnChange for the server, then for the client.</summary>
    public class SyncVar<T>
    {
        public delegate void OnChanged(T prev, T next, bool asServer);

        public event OnChanged OnChange;

        private T _value;

        public SyncVar()
        {
        }

        public SyncVar(T initialValue) => _value = initialValue;

        public SyncVar(SyncTypeSettings settings)
        {
        }

        public T Value
        {
            get => _value;
            set
            {
                if (!SyncTypes.CanWrite("SyncVar") || EqualityComparer<T>.Default.Equals(_value, value))
                    return;
                var prev = _value;
                _value = value;
                OnChange?.Invoke(prev, value, true);
                OnChange?.Invoke(prev, value, false);
            }
        }
    }
}
