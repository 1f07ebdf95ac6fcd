using System.ComponentModel.Composition;

namespace DriveWorksEZ.Core
{
    /// <summary>
    /// Base of the view models; the container fills the session and the main window's view model.
    /// </summary>
    public abstract class ViewModelBase : BindableBase
    {
        [Import]
        public Session Session { get; set; }

        [Import]
        public MainWindowViewModel MainWindowViewModel { get; set; }
    }
}
