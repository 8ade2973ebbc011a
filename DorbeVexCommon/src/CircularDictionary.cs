/*
 * Keeps at most CircleSize entries by pairing a Dictionary with a queue of keys in the order Add
 * received them. When the queue is full, Add dequeues the oldest key, removes its entry and
 * reports the evicted value through ValueRemoved. Removal by key is not supported, so eviction and
 * Clear are the only ways entries leave.
 */
using System;
using System.Collections.Generic;

namespace DorbeVex.Common {
    /// <summary>
    /// Dictionary capped at CircleSize entries. When full, adding a key evicts the oldest added
    /// key in insertion order; reads do not refresh an entry's age.
    /// </summary>
    public class CircularDictionary<TKey, TValue> : IDictionary<TKey, TValue> {
        public CircularDictionary(uint circleSize) {
            CircleSize = circleSize;
            _dictionary = new Dictionary<TKey, TValue>();
            _icollection = _dictionary;
            _ienum = _dictionary;
            _ienumr = _dictionary;
        }

        /// <summary>
        /// Raised after the evicted entry has already been removed, with that entry's value; Clear
        /// does not raise it.
        /// </summary>
        public event Action<TValue> ValueRemoved;

        public uint CircleSize {
            get;
            private set;
        }

        #region IEnumerable<KeyValuePair<TKey,TValue>> Members

        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator() {
            return _ienum.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return _ienumr.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Empties both stores together so the queue keeps matching the stored entries.
        /// </summary>
        public void Clear() {
            _dictionary.Clear();
            _queue.Clear();
        }

        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item) {
            if(_queue.Count == CircleSize) {
                _dictionary.Remove(_queue.Dequeue());
            }

            _icollection.Add(item);
            _queue.Enqueue(item.Key);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item) {
            throw new System.MethodAccessException(Resources.OperationNotSupported);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item) {
            return _icollection.Contains(item);
        }

        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) {
            _icollection.CopyTo(array, arrayIndex);
        }

        public int Count { get { return _dictionary.Count; } }

        public bool IsReadOnly { get { return ((System.Collections.IDictionary)_dictionary).IsReadOnly; } }

        public bool ContainsKey(TKey key) {
            return _dictionary.ContainsKey(key);
        }

        /// <summary>
        /// Example with CircleSize 2: adding A, B and then C dequeues A, removes it, raises
        /// ValueRemoved with A's value and then stores C. A duplicate key makes the inner Add
        /// throw, but only after any eviction has already run. With a CircleSize of zero, the first
        /// Add throws because the empty queue cannot be dequeued.
        /// </summary>
        public void Add(TKey key, TValue value) {
            if(_queue.Count == CircleSize) {
                var oldKey = _queue.Dequeue();
                // Copied to a local so a handler that unsubscribes between the null check and the
                // call is not invoked as null.
                var handler = ValueRemoved;

                if(handler != null) {
                    var removedValue = _dictionary[oldKey];

                    _dictionary.Remove(oldKey);
                    handler(removedValue);
                }
                else {
                    _dictionary.Remove(oldKey);
                }
            }

            _dictionary.Add(key, value);
            _queue.Enqueue(key);
        }

        /// <summary>
        /// Always throws. Removing a key outside eviction would leave that key behind in the queue.
        /// </summary>
        public bool Remove(TKey key) {
            throw new System.MethodAccessException(Resources.OperationNotSupported);
        }

        public bool TryGetValue(TKey key, out TValue value) {
            return _dictionary.TryGetValue(key, out value);
        }

        public TValue this[TKey key] { get { return _dictionary[key]; } set { _dictionary[key] = value; } }

        public ICollection<TKey> Keys { get { return _dictionary.Keys; } }

        public ICollection<TValue> Values { get { return _dictionary.Values; } }

        /// <summary>
        /// Keys in insertion order; the queue's count, not the dictionary's, decides when to evict.
        /// </summary>
        private readonly Queue<TKey> _queue = new Queue<TKey>();

        private readonly Dictionary<TKey, TValue> _dictionary;
        private readonly ICollection<KeyValuePair<TKey, TValue>> _icollection;
        private readonly IEnumerable<KeyValuePair<TKey, TValue>> _ienum;
        private readonly System.Collections.IEnumerable _ienumr;
    }
}
