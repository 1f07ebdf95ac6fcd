using System.Collections.ObjectModel;
using System.Windows;

namespace DriveWorksEZ.Core
{
    /// <summary>
    /// The screens the main window shows; a screen's DataContext is its view model.
    /// </summary>
    public static class ScreenManager
    {
        public static ObservableCollection<FrameworkElement> Screens { get; } = new ObservableCollection<FrameworkElement>();
    }
}
