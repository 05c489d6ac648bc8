using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Various extensions for <see cref="IDictionary{TKey, TValue}"/> and any class that implements IDictionary.
/// </summary>
public static class DictionaryExtensions
{
    public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dict, IDictionary<TKey, TValue> otherDict)
    {
        foreach (var pair in otherDict)
        {
            // The indexer overwrites existing keys, so otherDict's values win on duplicates.
            dict[pair.Key] = pair.Value;
        }
    }
}
