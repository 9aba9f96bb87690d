using System.Collections.Generic;

namespace Quavilor.Collections.Generic
{
    /// <summary>
    /// Dictionary Extension
    /// </summary>
    public static class DictionaryExtension
    {
        /// <summary>
        /// Get value or result is default value
        /// </summary>
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            // A null dictionary yields default(TValue) rather than throwing.
            if (dictionary == null)
            {
                return default(TValue);
            }

            if (!dictionary.TryGetValue(key, out TValue value))
            {
                return default(TValue);
            }

            return value;
        }

        /// <summary>
        /// Get value or result is defaultValue
        /// </summary>
        public static TValue GetValueOrCustomDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            // A null dictionary returns default(TValue), not defaultValue, so
            // GetStringValueOrEmptyFromStringKey gives null here.
            if (dictionary == null)
            {
                return default(TValue);
            }

            // A stored default value is returned as stored; only a missing key falls back to
            // defaultValue.
            if (!dictionary.TryGetValue(key, out TValue value))
            {
                return defaultValue;
            }

            return value;
        }

        /// <summary>
        /// Get string value or result is empty from string key
        /// </summary>
        public static string GetStringValueOrEmptyFromStringKey(this IDictionary<string, string> dictionary, string key)
        {
            return GetValueOrCustomDefault(dictionary, key, string.Empty);
        }
    }
}
