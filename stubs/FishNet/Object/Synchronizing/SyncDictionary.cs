// Stand-in for FishNet's SyncDictionary<TKey, TValue>, for the game's code only.
using System.Collections;
using System.Collections.Generic;

namespace FishNet.Object.Synchronizing
{
    /// <summary>One dictionary shared by server and client; each change raises OnChange for the server, then for the client.</summary>
    public class SyncDictionary<TKey, TValue> : IReadOnlyDictionary<TKey, TValue>
    {
        public delegate void SyncDictionaryChanged(SyncDictionaryOperation op, TKey key, TValue value, bool asServer);

        public event SyncDictionaryChanged OnChange;

        private readonly Dictionary<TKey, TValue> _collection = new Dictionary<TKey, TValue>();

        public int Count => _collection.Count;
        public IEnumerable<TKey> Keys => _collection.Keys;
        public IEnumerable<TValue> Values => _collection.Values;

        public TValue this[TKey key]
        {
            get => _collection[key];
            set
            {
                if (!SyncTypes.CanWrite("SyncDictionary"))
                    return;
                var op = _collection.ContainsKey(key) ? SyncDictionaryOperation.Set : SyncDictionaryOperation.Add;
                _collection[key] = value;
                Raise(op, key, value);
            }
        }

        public void Add(TKey key, TValue value)
        {
            if (!SyncTypes.CanWrite("SyncDictionary"))
                return;
            _collection.Add(key, value);
            Raise(SyncDictionaryOperation.Add, key, value);
        }

        public bool Remove(TKey key)
        {
            if (!SyncTypes.CanWrite("SyncDictionary") || !_collection.Remove(key, out var value))
                return false;
            Raise(SyncDictionaryOperation.Remove, key, value);
            return true;
        }

        public void Clear()
        {
            if (!SyncTypes.CanWrite("SyncDictionary"))
                return;
            _collection.Clear();
            Raise(SyncDictionaryOperation.Clear, default, default);
        }

        /// <summary>Sends the entry again after its value was changed in place.</summary>
        public void Dirty(TKey key)
        {
            if (SyncTypes.CanWrite("SyncDictionary") && _collection.TryGetValue(key, out var value))
                Raise(SyncDictionaryOperation.Set, key, value);
        }

        public bool ContainsKey(TKey key) => _collection.ContainsKey(key);
        public bool TryGetValue(TKey key, out TValue value) => _collection.TryGetValue(key, out value);
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _collection.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void Raise(SyncDictionaryOperation op, TKey key, TValue value)
        {
            // Both calls run at once inside the write, whereas FishNet raises the client's call
            // only when the change reaches the client.
            OnChange?.Invoke(op, key, value, true);
            OnChange?.Invoke(op, key, value, false);
        }
    }
}
