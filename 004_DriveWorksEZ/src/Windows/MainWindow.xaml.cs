using System.Windows;

namespace DriveWorksEZ.Windows
{
    /// <summary>
    /// The main window: the screens, the busy text and the active popup.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
