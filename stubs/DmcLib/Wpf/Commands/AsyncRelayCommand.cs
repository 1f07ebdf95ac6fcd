// Stand-in for the maker's general library (DmcLib): only the members the program calls.
using System;
using System.Threading.Tasks;

namespace DmcLib.Wpf.Commands
{
	/// <summary>
	/// A command whose delegate runs on a thread-pool thread; an exception comes back to the caller's context.
	/// </summary>
	public class AsyncRelayCommand : RelayCommand
	{
		public AsyncRelayCommand(Action<object> execute, Predicate<object> canExecute = null)
			: base(async p => await Task.Run(() => execute(p)), canExecute)
		{
		}
	}
}
