using System.Windows.Controls;

namespace DriveWorksEZ.Popups
{
    /// <summary>
    /// Interaction logic for ErrorPopup.xaml
    /// </summary>
    public partial class ErrorPopup : UserControl
    {
        public ErrorPopup()
        {
            this.InitializeComponent();
        }
    }
}
