using System.Collections.Generic;

namespace JallaRio.Data
{
    /// <summary>
    /// A dictionary that also keeps its keys in insertion order, so values can be read by key or
    /// by position. Both members are public fields so the saved game data serializes them.
    /// </summary>
    public class DictionaryList<TKey, TValue>
    {
        public Dictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>();

        public List<TKey> keyList = new List<TKey>();

        public int Length()
        {
            return keyList.Count;
        }

        public bool ContainsKey(TKey key)
        {
            return dictionary.ContainsKey(key);
        }

        /// <summary>
        /// Adds a new key at the end, or replaces the value of a key already held in its place.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            if (!dictionary.ContainsKey(key))
            {
                keyList.Add(key);
            }
            dictionary[key] = value;
        }

        public bool Remove(TKey key)
        {
            keyList.Remove(key);
            return dictionary.Remove(key);
        }

        /// <summary>
        /// The value of a key, or the default value when the key is not held.
        /// </summary>
        public TValue getValue(TKey key)
        {
            TValue value;
            dictionary.TryGetValue(key, out value);
            return value;
        }

        public TValue getValueByIndex(int index)
        {
            return dictionary[keyList[index]];
        }
    }
}
