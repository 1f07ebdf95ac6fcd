using System.Collections.Generic;

namespace DriveWorksEZ.Models
{
    /// <summary>
    /// A page rebuilt from a drive's program, with the links still to be added once every page has its blocks.
    /// </summary>
    public class PageData
    {
        public PageData(PageBase page, List<BlockLinkModel> blockLinks)
        {
            Page = page;
            BlockLinks = blockLinks;
        }

        public PageBase Page { get; }

        public List<BlockLinkModel> BlockLinks { get; }
    }
}
