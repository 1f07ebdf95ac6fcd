using DriveWorksEZ.Base;
using System.Collections.Generic;

namespace Compilation.Engine
{
	/// <summary>
	/// A port of a block: the register value a connector writes for it and the ports it is linked to.
	/// </summary>
	public class Port
	{
		public Port(int id, PortType type, int number, int value, string description, Block associatedBlock)
		{
			Id = id;
			Type = type;
			Number = number;
			Value = value;
			Description = description;
			AssociatedBlock = associatedBlock;
		}

		public int Id { get; }

		public PortType Type { get; }

		public int Number { get; }

		public int Value { get; }

		public string Description { get; }

		public Block AssociatedBlock { get; }

		public List<Port> ConnectedPorts { get; } = new List<Port>();

		/// <summary>
		/// True once a connector pair for this port is compiled.
		/// </summary>
		public bool IsProcessed { get; set; }
	}
}
