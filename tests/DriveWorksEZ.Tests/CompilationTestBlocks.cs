/*
 * Records and a class that stand for the diagram interfaces the compilation and drive state
 * engines take. Only the values the tests pass carry meaning, and every other member gives a fixed
 * default (0, null, false or empty). A block's Position follows its number, so copies placed with
 * different numbers also sit at different points.
 */
using DriveWorksEZ.Base;
using DriveWorksEZ.Base.Data;
using System.Collections.Generic;
using System.Drawing;

namespace DriveWorksEZ.Tests
{
	// Diagram items as the program hands them to the compilation engine.
	public record TestPort(int Id, PortType Type, int Number, int Value) : IPort
	{
		public string Description => "Port " + Id;
	}

	/// <summary>
	/// As a record, a TestBlock is equal to another one only when every value matches, and Ports is
	/// compared by reference.
	/// </summary>
	public record TestBlock(int Id, int Number, string DisplayName, bool UseOnce, IEnumerable<IPort> Ports) : IBlock
	{
		/// <summary>
		/// x is always 0, and y is the block's number.
		/// </summary>
		public PointF Position => new PointF(0, Number);
		/// <summary>
		/// Redeclared as a settable property so that Ports can be replaced after construction; it
		/// starts from the constructor argument.
		/// </summary>
		public IEnumerable<IPort> Ports { get; set; } = Ports;
		public int BlockOrder => 0;
		public int BlockTabId => 0;
		public int BlockSubTabId => 0;
		public string Description => DisplayName;
		public string DetailedDescription => DisplayName;
		public string GraphicOneTextLineOne => DisplayName;
		public string GraphicOneTextLineTwo => null;
		public string HexColor => null;
		public string Image => null;
		public string HelpFileLink => null;
		public bool IsCommentSynced => false;
		public int BlockPairGroupId => 0;
		public bool RequiresProMode => false;
		public bool SimulatedInputEnabled => false;
		public IEnumerable<string> ParameterIds => new string[0];
		public Dictionary<string, ushort> HiddenParameterIdsAndValues => new Dictionary<string, ushort>();
		public IEnumerable<BitParameterInfo> BitParameters => new BitParameterInfo[0];
		public Dictionary<string, int> AnalogOutputParameterIdsAndValues => new Dictionary<string, int>();
	}

	// A class, not a record: the drive engine keys live data by link while it sets LiveData.
	public class TestLink(IBlock sourceBlock, IPort sourcePort, IBlock targetBlock, IPort targetPort) : IBlockLink
	{
		public IBlock SourceBlock => sourceBlock;
		public IPort SourcePort => sourcePort;
		public IBlock TargetBlock => targetBlock;
		public IPort TargetPort => targetPort;
		/// <summary>
		/// Set by the drive state engine while it monitors, for example "45.67%", or "xxx.xx%"
		/// after a disconnect.
		/// </summary>
		public string LiveData { get; set; }
	}

	/// <summary>
	/// WriteValue and ReadValue are the port values that write and read this register.
	/// </summary>
	public record TestRegister(SpecialConnectionType Type, string Id, int WriteValue, int ReadValue) : ISpecialConnection;
}
