using DmcLib.Wpf.Commands;
using System.Windows.Input;

namespace DriveWorksEZ.Core
{
    /// <summary>
    /// Base of the popups' view models; a popup shows while the main window's view model holds it.
    /// </summary>
    public abstract class PopupViewModel : ViewModelBase
    {
        protected PopupViewModel()
        {
            CloseCommand = new RelayCommand(_ => MainWindowViewModel.ClosePopup(this));
        }

        /// <summary>
        /// Closes the popup.
        /// </summary>
        public ICommand CloseCommand { get; private set; }

        /// <summary>
        /// Sets the popup up before it is used; each popup overrides it with its own state.
        /// </summary>
        public virtual void Initialize()
        {
        }
    }
}
