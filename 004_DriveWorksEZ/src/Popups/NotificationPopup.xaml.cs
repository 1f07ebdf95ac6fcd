using System.Windows.Controls;

namespace DriveWorksEZ.Popups
{
    /// <summary>
    /// The view of NotificationPopupViewModel: header, body, checkbox and up to four buttons.
    /// </summary>
    public partial class NotificationPopup : UserControl
    {
        public NotificationPopup()
        {
            this.InitializeComponent();
        }
    }
}
