using DriveWorksEZ.Models;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;

namespace DriveWorksEZ.UIHelperClasses.SearchAndReplace
{
    /// <summary>
    /// A result listed in the console that leads to an item of a page when clicked.
    /// </summary>
    public abstract class NavigableResult
    {
        protected NavigableResult(PageBase page, NodeViewModelBase block)
        {
            Page = page;
            Block = block;
        }

        public PageBase Page { get; }

        /// <summary>
        /// The block or comment the result is about; null when it has no place on a page.
        /// </summary>
        public NodeViewModelBase Block { get; }
    }
}
