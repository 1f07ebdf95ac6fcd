using DriveWorksEZ.Base;
using System.Collections.Generic;
using System.Drawing;

namespace DriveWorksEZ.Tests
{
	// Diagram items as the program hands them to the compilation engine.
	public record TestPort(int Id, PortType Type, int Number, int Value) : IPort
	{
		public string Description => "Port " + Id;
	}

	public record TestBlock(int Id, int Number, string DisplayName, bool UseOnce, IEnumerable<IPort> Ports) : IBlock
	{
		public PointF Position => new PointF(0, Number);

		public IEnumerable<IPort> Ports { get; set; } = Ports;
	}

	public record TestLink(IBlock SourceBlock, IPort SourcePort, IBlock TargetBlock, IPort TargetPort) : IBlockLink
	{
		public string LiveData { get; set; }
	}

	public record TestRegister(SpecialConnectionType Type, string Id, int WriteValue, int ReadValue) : ISpecialConnection;
}
