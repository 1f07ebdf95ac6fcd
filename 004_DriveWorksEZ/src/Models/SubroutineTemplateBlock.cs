using System.Collections.Generic;
using DriveWorksEZ.Base;

namespace DriveWorksEZ.Models
{
    /// <summary>
    /// A block a subroutine page makes: the block that calls the subroutine on other pages, or the page's output block.
    /// </summary>
    public class SubroutineTemplateBlock : TemplateBlock
    {
        public SubroutineTemplateBlock(IEnumerable<IPort> ports) : base(ports)
        {
        }
    }
}
