/*
 * Dictionary helpers for swapping keys with values and for reading a key with a fallback value
 * instead of an exception.
 */
using System;
using System.Collections.Generic;

namespace ResearchUtilities.MiscUtilities.ExtensionMethods
{
    public static class DictionaryExtensions
    {
        public static Dictionary<TValue, TKey> Flip<TKey, TValue>(this IDictionary<TKey, TValue> source)
        {
            var dictionary = new Dictionary<TValue, TKey>();
            foreach (var entry in source)
            {
                // When several keys share a value, the first key met in the source's enumeration
                // order is kept and later ones are dropped.
                if (!dictionary.ContainsKey(entry.Value))
                    dictionary.Add(entry.Value, entry.Key);
            }
            return dictionary;
        }
        
        public static TValue GetValueOrDefault<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, TKey key)
        {
            // Delegates to the overload below with default(TValue) as the fallback.
            return dictionary.GetValueOrDefault<TKey, TValue>(key, default);
        }

        public static TValue GetValueOrDefault<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            if (dictionary == null) throw new ArgumentNullException(nameof(dictionary));
            // A null dictionary throws ArgumentNullException; a missing key yields defaultValue.
            return !dictionary.TryGetValue(key, out var value) ? defaultValue : value;
        }
    }
}
