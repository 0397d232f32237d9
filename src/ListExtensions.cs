using System;
using System.Collections.Generic;

namespace ListExtensions
{
	public static class ListExtensions
	{
		/// <summary>
		/// Случайный элемент списка (UnityEngine.Random); пустой список даёт default.
		/// </summary>
		public static T GetRandom<T>(this IList<T> list)
		{
			return list.Count == 0 ? default(T) : list[UnityEngine.Random.Range(0, list.Count)];
		}

		public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
		{
			foreach (T item in source)
			{
				action(item);
			}
		}
	}
}
