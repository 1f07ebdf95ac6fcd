using System.Collections.Generic;
using System.Drawing;
using DriveWorksEZ.Base.Data;

namespace DriveWorksEZ.Base
{
	public interface IBlock
	{
		int Id { get; }

		int Number { get; }

		string DisplayName { get; }

		bool UseOnce { get; }

		PointF Position { get; }

		IEnumerable<IPort> Ports { get; set; }

		int BlockOrder { get; }

		int BlockTabId { get; }

		int BlockSubTabId { get; }

		string Description { get; }

		string DetailedDescription { get; }

		string GraphicOneTextLineOne { get; }

		string GraphicOneTextLineTwo { get; }

		string HexColor { get; }

		string Image { get; }

		string HelpFileLink { get; }

		bool IsCommentSynced { get; }

		/// <summary>
		/// Blocks sharing a non-zero group id belong together; 0 is no group.
		/// </summary>
		int BlockPairGroupId { get; }

		/// <summary>
		/// Only pro users get the block.
		/// </summary>
		bool RequiresProMode { get; }

		bool SimulatedInputEnabled { get; }

		/// <summary>
		/// The names of the parameters the block relates to.
		/// </summary>
		IEnumerable<string> ParameterIds { get; }

		/// <summary>
		/// Related parameters the user does not see, with the value the block sets them to.
		/// </summary>
		Dictionary<string, ushort> HiddenParameterIdsAndValues { get; }

		IEnumerable<BitParameterInfo> BitParameters { get; }

		/// <summary>
		/// The analog-output select parameters the block's value can be sent to, with the value that selects the block.
		/// </summary>
		Dictionary<string, int> AnalogOutputParameterIdsAndValues { get; }
	}
}
