// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A small key-value table held in two lists, so that Instantiate (which copies lists of the
    /// stand-in's components element by element) copies it whole; a Dictionary would come back
    /// empty. Lookups are linear: the tables hold a few entries.
    /// </summary>
    internal sealed class PropertyTable<TKey, TValue>
    {
        private List<TKey> m_Keys = new List<TKey>();
        private List<TValue> m_Values = new List<TValue>();

        private int IndexOf(TKey key)
        {
            EqualityComparer<TKey> comparer = EqualityComparer<TKey>.Default;
            for (int i = 0; i < m_Keys.Count; i++)
            {
                if (comparer.Equals(m_Keys[i], key))
                {
                    return i;
                }
            }
            return -1;
        }

        internal int Count
        {
            get { return m_Keys.Count; }
        }

        internal IEnumerable<TKey> Keys
        {
            get { return m_Keys.ToArray(); }
        }

        internal TValue this[TKey key]
        {
            set
            {
                int index = IndexOf(key);
                if (index >= 0)
                {
                    m_Values[index] = value;
                }
                else
                {
                    m_Keys.Add(key);
                    m_Values.Add(value);
                }
            }
        }

        internal bool TryGetValue(TKey key, out TValue value)
        {
            int index = IndexOf(key);
            value = index >= 0 ? m_Values[index] : default(TValue);
            return index >= 0;
        }

        internal bool ContainsKey(TKey key)
        {
            return IndexOf(key) >= 0;
        }

        internal void Remove(TKey key)
        {
            int index = IndexOf(key);
            if (index >= 0)
            {
                m_Keys.RemoveAt(index);
                m_Values.RemoveAt(index);
            }
        }

        internal void Clear()
        {
            m_Keys.Clear();
            m_Values.Clear();
        }

        internal void CopyFrom(PropertyTable<TKey, TValue> other)
        {
            m_Keys = new List<TKey>(other.m_Keys);
            m_Values = new List<TValue>(other.m_Values);
        }
    }
}
