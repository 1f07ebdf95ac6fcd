using System.Windows.Controls;

namespace DriveWorksEZ.CustomControls
{
    /// <summary>
    /// A toolbar button; the programming screen's page button opens its context menu on a click.
    /// </summary>
    public class ImageButton : Button
    {
    }
}
