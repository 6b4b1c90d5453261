using System.Collections;
using System.Collections.Generic;

namespace Flare_Target_Spreadsheets.Util
{
    /// <summary>
    /// A map object that handles storage of appropriate values with keys
    /// when no value is stored.
    /// </summary>
    public class StorageMap<K, V> : IEnumerable<V>
    {
        /// <summary>
        /// Whether or not to throw an error on <c>null</c> <c>Get</c> calls.
        /// </summary>
        private bool _handleNullReturns;

        /// <summary>
        /// Total number of instances within this map.
        /// </summary>
        public int Count
        {
            get { return map.Count; }
        }

        Dictionary<K, V> map = new Dictionary<K, V>();

        /// <summary>
        /// Initializes this map instance to a clean map with no storage map
        /// configuration.
        /// Consider using specific cosntructors as some types will throw an exception without
        /// appropriate configuration.
        /// </summary> 
        public StorageMap(bool handleNullReturns)
        {
            // When true, Get returns default(V) for a missing key; when false, a missing key
            // throws KeyNotFoundException.
            _handleNullReturns = handleNullReturns;
        }

        /// <summary>
        /// The parameterless constructor turns on default-value returns.
        /// </summary>
        public StorageMap() : this(true) { /* No action */ }


        /// <summary>
        /// Assigns the given value to the key stored within this instance.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Put(K key, V value)
        {
            // Put overwrites any existing value stored for the key and never throws on duplicates.
            map[key] = value;
        }

        /// <summary>
        /// Gets the contained value stored at the given key. If this object signals non-null handling 
        /// then this method returns the default value of V if no value is contained at <c>key</c>.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public V Get(K key)
        {
            if (_handleNullReturns)
            {
                V value = default(V);
                // TryGetValue sets value to default(V) when the key is missing, so null or zero
                // comes back without an exception.
                map.TryGetValue(key, out value);

                return value;
            }

            return map[key];
        }

        /// <summary>
        /// Removes the value at the given key.
        /// </summary>
        /// <param name="key"></param>
        public void Remove(K key)
        {
            map.Remove(key);
        }

        /// <summary>
        /// Returns all keys used in this map.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<K> Keys()
        {
            return map.Keys;
        }

        /// <summary>
        /// Clears contents of this map.
        /// </summary>
        public void Clear()
        {
            map.Clear();
        }

        /// <summary>
        /// Required for <c>IEnumerable</c> interface.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<V> GetEnumerator()
        {
            // Enumeration yields values only; use Keys() to get the keys.
            return map.Values.GetEnumerator();
        }


        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
