using DmcLib.Threading;

namespace DriveWorksEZ.Models
{
    /// <summary>
    /// What a page's graph source needs of the programming view model: the pages and the template blocks.
    /// </summary>
    public interface IPageOwner
    {
        PageCollection Pages { get; }

        SynchronizedObservableCollection<TemplateBlock> TemplateBlocks { get; }
    }
}
