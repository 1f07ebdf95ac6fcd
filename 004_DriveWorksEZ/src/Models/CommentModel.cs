using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;

namespace DriveWorksEZ.Models
{
    /// <summary>
    /// A text comment on a page; its Content is the text.
    /// </summary>
    public class CommentModel : NodeViewModelBase
    {
    }
}
