using DriveWorksEZ.UIHelperClasses.SearchAndReplace;

namespace DriveWorksEZ.Models
{
    /// <summary>
    /// A compilation error listed in the console, with the page and block it was found at, where known.
    /// </summary>
    public class ErrorResult : NavigableResult
    {
        public ErrorResult(string message) : base(null, null)
        {
            Message = message;
        }

        public ErrorResult(PageBase page, BlockModel block, string message) : base(page, block)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
