using Telerik.Windows.Controls;

namespace DriveWorksEZ.CustomControls
{
    /// <summary>
    /// The diagram's shape showing a text comment (its DataContext).
    /// </summary>
    public class CommentShape : RadDiagramShape
    {
    }
}
