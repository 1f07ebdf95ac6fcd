/*
 * Holds one page's blocks and links, its page number and whether it is a subroutine page, so the
 * page can be compiled as one unit.
 */
using System.Collections.Generic;
using System.Linq;

namespace DriveWorksEZ.Base
{
	/// <summary>
	/// The blocks and links of one page, compiled together.
	/// </summary>
	public class BlockGroup
	{
		public BlockGroup(int pageNumber, bool isSubroutine, IEnumerable<IBlock> blocks, IEnumerable<IBlockLink> links)
		{
			PageNumber = pageNumber;
			IsSubroutine = isSubroutine;
			// ToList copies both sequences into new lists, so later changes to the caller's
			// collections do not change the group.
			Blocks = blocks.ToList();
			Links = links.ToList();
		}

		public List<IBlock> Blocks { get; set; }

		public List<IBlockLink> Links { get; set; }

		public int PageNumber { get; set; }

		public bool IsSubroutine { get; set; }
	}
}
