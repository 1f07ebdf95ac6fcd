// Stand-in for the maker's general library (DmcLib): only the members the program calls.
using System;

namespace DmcLib.Events
{
	public static class EventHelper
	{
		/// <summary>
		/// Raises the event if anyone listens.
		/// </summary>
		public static void FireEvent<T>(object sender, EventHandler<T> handler, T args)
		{
			handler?.Invoke(sender, args);
		}
	}
}
