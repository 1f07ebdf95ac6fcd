using System.Collections.Generic;
using System.Linq;

namespace DriveWorksEZ.Base.Data
{
	/// <summary>
	/// A program rebuilt from the connectors read off a drive: subroutine groups first, then the program's own group.
	/// </summary>
	public class UploadedProgram
	{
		public List<UploadedGroup> Groups { get; } = new List<UploadedGroup>();

		/// <summary>
		/// What could not be placed; the program is only usable when this is empty.
		/// </summary>
		public List<string> Errors { get; } = new List<string>();
	}

	/// <summary>
	/// The blocks and links of one page.
	/// </summary>
	public class UploadedGroup
	{
		public bool IsSubroutineGroup { get; set; }

		/// <summary>
		/// Block ids of zero or below are subroutines.
		/// </summary>
		public List<UploadedBlock> Blocks { get; } = new List<UploadedBlock>();

		/// <summary>
		/// The parts of the page that were compiled one after another; each ends where no block is left half connected.
		/// </summary>
		public List<UploadedSubGroup> UploadedSubGroups { get; } = new List<UploadedSubGroup>();

		/// <summary>
		/// All links of the page: the same objects as those of its sub-groups.
		/// </summary>
		public IEnumerable<UploadedLink> Links => UploadedSubGroups.SelectMany(s => s.Links);
	}

	public class UploadedSubGroup
	{
		public List<UploadedLink> Links { get; } = new List<UploadedLink>();
	}

	public class UploadedBlock
	{
		public UploadedBlock(int id, int number)
		{
			Id = id;
			Number = number;
		}

		public int Id { get; }

		public int Number { get; }
	}

	/// <summary>
	/// A link between two numbered blocks of a page. A port id of 0 stands for the first port of a subroutine block.
	/// </summary>
	public class UploadedLink
	{
		public UploadedLink(int sourceBlockNumber, int sourcePortId, int targetBlockNumber, int targetPortId)
		{
			SourceBlockNumber = sourceBlockNumber;
			SourcePortId = sourcePortId;
			TargetBlockNumber = targetBlockNumber;
			TargetPortId = targetPortId;
		}

		public int SourceBlockNumber { get; }

		public int SourcePortId { get; set; }

		public int TargetBlockNumber { get; }

		public int TargetPortId { get; set; }
	}
}
