using System;
using System.Collections.Generic;
using System.Collections;

namespace IxteTia.Escapement.Collections {
    /// <summary>
    /// Values are always null; only the keys carry the set's contents.
    /// </summary>
    public class HashSet<T> : IEnumerable<T> {
        private Dictionary<T, object> set;
        public int Count { get { return set.Count; } }

        public HashSet() {
            set = new Dictionary<T, object>();
        }

        public HashSet(int capacity) {
            set = new Dictionary<T, object>(capacity);
        }

        public HashSet(IEqualityComparer<T> comparer) {
            set = new Dictionary<T, object>(comparer);
        }

        public HashSet(int capacity, IEqualityComparer<T> comparer) {
            set = new Dictionary<T, object>(capacity, comparer);
        }

        /// <summary>
        /// Adds an object to the underlying dictionary.
        /// </summary>
        /// <param name="item">Object to add.</param>
        public bool Add(T item) {
            // Dictionary.Add throws on a duplicate key, so checking first turns a repeat into a
            // false return instead. A null item throws here.
            if (set.ContainsKey(item))
                return false;

            set.Add(item, null);
            return true;
        }

        /// <summary>
        /// Removes an object from the underlying dictionary.
        /// </summary>
        /// <param name="item">Object to remove.</param>
        public bool Remove(T item) {
            return set.Remove(item);
        }

        /// <summary>
        /// Clears the underlying dictionary from contents.
        /// </summary>
        public void Clear() {
            set.Clear();
        }

        /// <summary>
        /// Determines if the set contains an object.
        /// </summary>
        /// <param name="item">Object to check.</param>
        public bool Contains(T item) {
            return set.ContainsKey(item);
        }

        public IEnumerator<T> GetEnumerator() {
            // Order follows the dictionary, not insertion order. Changing the set while
            // enumerating makes the enumerator throw.
            return set.Keys.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return set.Keys.GetEnumerator();
        }
    }
}
