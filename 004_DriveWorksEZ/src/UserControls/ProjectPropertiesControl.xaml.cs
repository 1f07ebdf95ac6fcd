using System.Windows.Controls;

namespace DriveWorksEZ.UserControls
{
    /// <summary>
    /// The project's drive model, platform and application ID.
    /// </summary>
    public partial class ProjectPropertiesControl : UserControl
    {
        public ProjectPropertiesControl()
        {
            this.InitializeComponent();
        }
    }
}
