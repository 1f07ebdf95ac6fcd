using DmcLib.Threading;

namespace DriveWorksEZ.Models
{
    /// <summary>
    /// The pages of the open project, regular and subroutine pages in the order they were added.
    /// </summary>
    public class PageCollection : SynchronizedObservableCollection<PageBase>
    {
    }
}
