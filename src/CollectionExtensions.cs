using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;

/// <summary>
/// Various extensions methods for <see cref="IList%lt;T>"/> and any class that implements IList.
/// </summary>
public static class CollectionExtensions
{
    /// <summary>
    /// The default separator used in ToString, feel free to change the value to make
    /// it easier to copy and paste into documents, excel or any other app.
    /// </summary>
    private const String DEFAULT_SEPARATOR = ",";

    /// <summary>
    /// List rolling.
    /// </summary>
    public static void Shuffle<T>(
        this IList<T> list
    )
    {
        // Fisher–Yates shuffle: walks n down from the end and swaps each slot with a random index
        // in [0, n]. Lists of zero or one item are left as they are.
        int n = list.Count;

        while (n > 1)
        {
            n--;
            // The int overload of Range excludes its upper bound, hence n + 1.
            int k = UnityEngine.Random.Range(0, n + 1);

            // Simple swap of variables
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    public static void Shuffle<T>(
        this IList<T> list,
        System.Random random
    )
    {
        int n = list.Count;

        while (n > 1)
        {
            n--;
            // A null random falls back to UnityEngine.Random, so that path is not reproducible by
            // seed.
            int k = random == null ? UnityEngine.Random.Range(0, n + 1) : random.Next(n + 1);

            // Simple swap of variables
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    public static void Shuffle<T>(
        this IList<T> list,
        int seed
    )
    {
        // The same seed and list length always give the same permutation.
        Shuffle (list, new System.Random (seed));
    }

    /// <summary>
    /// Performs <see cref="IList%lt;T>.ToString()"/> calling the method <see cref="IList%lt;T>.ListToString(string)"/>;
    /// will print file in the callers filename and line as well.
    /// 
    ///    For convenience Debug.Log() returns the calling filename and line number in the console.
    ///    See: http://docs.unity3d.com/ScriptReference/Debug.Log.html
    /// 
    /// </summary>
    public static void PrintList<T>(
        this IList<T> list,
        string separator = DEFAULT_SEPARATOR
    )
    {
        Debug.Log(ListToString(list, separator));
    }

    public static string ListToString<T>(
        this IList<T> list,
        string separator = DEFAULT_SEPARATOR
    )
    {
        var sb = new StringBuilder();

        // A null list gives an empty string instead of throwing.
        if (list != null)
        {
            for (int i = 0; i < list.Count; i++)
            {
                // Uses the index, so every item gets a separator, even items that print as empty.
                // For example {"", "a"} gives ",a".
                if (i > 0)
                {
                    sb.Append(separator);
                }
                sb.Append(list[i]);
            }
        }

        return sb.ToString();
    }

    public static void PrintArray<T>(
        this T[] array,
        string separator = DEFAULT_SEPARATOR
    )
    {
        Debug.Log(ArrToString(array, separator));
    }

    public static void PrintArrayObject(
        this Array array,
        string separator = DEFAULT_SEPARATOR
    )
    {
        Debug.Log(ArrayObjToString(array, separator));
    }

    public static string ArrayObjToString(
        this Array array,
        string separator = DEFAULT_SEPARATOR
    )
    {
        var sb = new StringBuilder();

        for (int i = 0; i < array.Length; i++)
        {
            // Tests the builder length rather than the index, so no separator follows leading
            // items that print as empty. For example {"", "a"} gives "a".
            if (sb.Length > 0)
            {
                sb.Append(separator);
            }
            sb.Append(array.GetValue(i));
        }

        return sb.ToString();
    }

    public static string ArrToString<T>(
        this T[] array,
        string separator = DEFAULT_SEPARATOR
    )
    {
        // A null array gives an empty string.
        if (array == null) return String.Empty;

        var sb = new StringBuilder();

        for (int i = 0; i < array.Length; i++)
        {
            if (sb.Length > 0)
            {
                sb.Append(separator);
            }
            sb.Append(array[i]);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Removes only the first item the comparer matches, then stops. Later equal items stay.
    /// </summary>
    public static void Remove<T>(this IList<T> list, T target, IEqualityComparer<T> comparator)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (comparator.Equals(list[i], target))
            {
                list.RemoveAt(i);
                return;
            }
        }
    }


    public static int CountHowMany<T>(this IList<T> list, Predicate<T> query)
    {
        int res = 0;
        for (int i = 0; i < list.Count; i++)
        {
            if (query(list[i]))
                res++;
        }

        return res;
    }

    /// <summary>
    /// Gets the hash code of all items added to the list in order to detect changes to the collection.
    /// NOTE: uses the reflectively calculated .GetHashCode() method for items added - if the objects are custom, each should override GetHashCode
    /// </summary>
    /// <returns>The hash for contents.</returns>
    public static int GetHashForContents<T>(this List<T> input)
    {
        var hash = 17;

        // A null list and an empty list both give 17.
        if (input != null && input.Count > 0)
        {
            foreach (T i in input)
            {
                // Each step is hash * 3 + item hash, so order matters and overflow wraps in the
                // default unchecked context. For example, items hashing 1 then 2 give 17 -> 52 ->
                // 158. A null item throws.
                hash = (hash << 1) + hash + i.GetHashCode();
            }
        }

        return hash;
    }
}
