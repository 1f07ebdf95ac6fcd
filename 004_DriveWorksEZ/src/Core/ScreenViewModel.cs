using DriveWorksEZ.Enums;

namespace DriveWorksEZ.Core
{
    /// <summary>
    /// Base of the screens' view models.
    /// </summary>
    public abstract class ScreenViewModel : ViewModelBase
    {
        /// <summary>
        /// Sets the screen up when it is shown; each screen overrides it with its own state.
        /// </summary>
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// Undoes Initialize when the screen goes.
        /// </summary>
        public virtual void Deinitialize()
        {
        }

        /// <summary>
        /// Marks the session busy and shows the busy text of the given job.
        /// </summary>
        public void SetBusy(BusyPopupType type)
        {
            MainWindowViewModel.BusyPopupType = type;
            Session.IsBusy = true;
            Session.ShowBusy = true;
        }

        public void UnsetBusy()
        {
            Session.IsBusy = false;
            Session.ShowBusy = false;
        }
    }
}
