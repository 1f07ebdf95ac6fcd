// Stand-in for the maker's general library (DmcLib): only the members the program calls.
using System.Collections.Generic;

namespace DmcLib
{
	public static class CollectionExtensions
	{
		/// <summary>
		/// Adds the items to the collection.
		/// </summary>
		public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
		{
			foreach (var item in items)
			{
				collection.Add(item);
			}
		}
	}
}
