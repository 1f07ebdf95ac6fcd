using System.Windows.Controls;

namespace DriveWorksEZ.UserControls
{
    /// <summary>
    /// A popup's folder, with a browse button, and file name.
    /// </summary>
    public partial class FileLocationControl : UserControl
    {
        public FileLocationControl()
        {
            this.InitializeComponent();
        }
    }
}
