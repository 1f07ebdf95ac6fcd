/*
 * A block template read from a drive model's data and exposed through IBlock. Ports is held as a
 * DatabasePort list, and the IBlock view returns that same list. A set through IBlock copies the
 * given ports into a new list. Collection properties start empty, so a block whose data leaves
 * them out still enumerates as empty.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace DriveWorksEZ.Base.Data
{
	/// <summary>
	/// A template block of a drive model, as read from its database.
	/// </summary>
	public class DatabaseBlock : IBlock
	{
		public int Id { get; set; }

		public int Number { get; set; }

		public string DisplayName { get; set; }

		public bool UseOnce { get; set; }

		public PointF Position { get; set; }

		public List<DatabasePort> Ports { get; set; } = new List<DatabasePort>();

		IEnumerable<IPort> IBlock.Ports
		{
			get => Ports;
			// Cast throws InvalidCastException when any given port is not a DatabasePort. ToList
			// runs the cast at once, so the setter throws before assigning and the old list stays.
			set => Ports = value.Cast<DatabasePort>().ToList();
		}

		public int BlockOrder { get; set; }

		public int BlockTabId { get; set; }

		public int BlockSubTabId { get; set; }

		public string Description { get; set; }

		public string DetailedDescription { get; set; }

		public string GraphicOneTextLineOne { get; set; }

		public string GraphicOneTextLineTwo { get; set; }

		public string HexColor { get; set; }

		public string Image { get; set; }

		public string HelpFileLink { get; set; }

		public bool IsCommentSynced { get; set; }

		public int BlockPairGroupId { get; set; }

		public bool RequiresProMode { get; set; }

		public bool SimulatedInputEnabled { get; set; }

		/// <summary>
		/// The lowest platform of the drive model that has the block.
		/// </summary>
		public int MinPlatform { get; set; } = 1;

		public IEnumerable<string> ParameterIds { get; set; } = new List<string>();

		public Dictionary<string, ushort> HiddenParameterIdsAndValues { get; set; } = new Dictionary<string, ushort>();

		public IEnumerable<BitParameterInfo> BitParameters { get; set; } = new List<BitParameterInfo>();

		public Dictionary<string, int> AnalogOutputParameterIdsAndValues { get; set; } = new Dictionary<string, int>();
	}
}
