using System.Collections.Generic;

namespace QuateVia.ValtaNix
{
	/// <summary>
	/// Reuses lists instead of making new ones for short-lived work. A released list is cleared and
	/// handed out again by a later Get; the caller must not use it after Release.
	/// </summary>
	public static class ListPool<T>
	{
		private static readonly Stack<List<T>> pool = new Stack<List<T>>();

		public static List<T> Get()
		{
			lock (pool)
			{
				if (pool.Count > 0)
					return pool.Pop();
			}
			return new List<T>();
		}

		/// <summary>
		/// A pooled list that holds the items of copyFrom.
		/// </summary>
		public static List<T> Get(IEnumerable<T> copyFrom)
		{
			List<T> list = Get();
			list.AddRange(copyFrom);
			return list;
		}

		public static void Release(List<T> list)
		{
			list.Clear();
			lock (pool)
			{
				pool.Push(list);
			}
		}
	}
}
