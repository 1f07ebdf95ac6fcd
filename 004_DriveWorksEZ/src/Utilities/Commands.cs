using DmcLib.Wpf.Commands;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DriveWorksEZ.Utilities
{
    /// <summary>
    /// Builds the screens' commands.
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// A command that runs the action on the UI thread.
        /// </summary>
        public static ICommand NewSyncCommand(Action action)
        {
            return new RelayCommand(_ => action());
        }

        public static ICommand NewSyncCommand(Action<object> action)
        {
            return new RelayCommand(action);
        }

        /// <summary>
        /// A command that raises the event the function returns, with the sender given; a null event is skipped.
        /// </summary>
        public static ICommand NewEventCommand(object sender, Func<EventHandler> getEvent)
        {
            return new RelayCommand(_ => getEvent()?.Invoke(sender, EventArgs.Empty));
        }

        /// <summary>
        /// A command that runs the action on a thread-pool thread.
        /// </summary>
        public static ICommand NewAsyncCommand(Action action)
        {
            return new AsyncRelayCommand(_ => action());
        }

        public static ICommand NewAsyncCommand(Action<object> action)
        {
            return new AsyncRelayCommand(action);
        }

        /// <summary>
        /// A command that starts the task on the UI thread and awaits it there.
        /// </summary>
        public static ICommand NewAsyncCommand(Func<Task> task)
        {
            return new RelayCommand(async _ => await task());
        }
    }
}
