using System.Windows.Controls;

namespace DriveWorksEZ.Wpf.Views
{
    /// <summary>
    /// The view of SearchViewModel.
    /// </summary>
    public partial class SearchPopup : UserControl
    {
        public SearchPopup()
        {
            this.InitializeComponent();
        }
    }
}
