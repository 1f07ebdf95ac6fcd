using DriveWorksEZ.Enums;
using DriveWorksEZ.Models;
using DriveWorksEZ.UIHelperClasses.SearchAndReplace;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;

namespace DriveWorksEZ.UIHelperClasses
{
    /// <summary>
    /// A block or comment of a page, offered to the search; the search results' filter picks the matches.
    /// </summary>
    public class SearchResult : NavigableResult
    {
        public SearchResult(PageBase page, NodeViewModelBase block, PageType pageType) : base(page, block)
        {
            PageType = pageType;
        }

        public PageType PageType { get; }
    }
}
