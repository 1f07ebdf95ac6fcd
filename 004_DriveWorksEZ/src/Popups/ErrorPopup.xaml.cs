using System.Windows.Controls;

namespace DriveWorksEZ.Popups
{
    /// <summary>
    /// Interaction logic for NotificationPopup.xaml
    /// </summary>
    public partial class ErrorPopup : UserControl
    {
        /// <summary>
        /// Markup for this control lives in NotificationPopup.xaml, whose x:Class is ErrorPopup.
        /// </summary>
        public ErrorPopup()
        {
            this.InitializeComponent();
        }
    }
}
