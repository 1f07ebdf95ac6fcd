using DriveWorksEZ.Base.Enums;
using System.Collections.Generic;
using System.Drawing;

namespace Compilation.Engine
{
	/// <summary>
	/// A block of a page being compiled, with the ports its links join.
	/// </summary>
	public class Block
	{
		public Block(int id, int number, string displayName, bool useOnce, PointF position, int pageNumber)
		{
			Id = id;
			Number = number;
			DisplayName = displayName;
			UseOnce = useOnce;
			Position = position;
			PageNumber = pageNumber;
		}

		public int Id { get; }

		public int Number { get; }

		public string DisplayName { get; }

		public bool UseOnce { get; }

		public PointF Position { get; }

		public int PageNumber { get; }

		public Port OutputPort { get; set; }

		/// <summary>
		/// Null when the block has no input ports.
		/// </summary>
		public List<Port> InputPorts { get; set; }

		/// <summary>
		/// A block without inputs is an input, one without an output is an output.
		/// </summary>
		public BlockType Type => InputPorts == null ? BlockType.Input : (OutputPort == null ? BlockType.Output : BlockType.Oper);

		/// <summary>
		/// True once the block's output connections are compiled.
		/// </summary>
		public bool IsProcessed => OutputPort != null && OutputPort.IsProcessed;

		/// <summary>
		/// How many operation blocks lie between this block and its output block.
		/// </summary>
		public int NLevel { get; set; }
	}
}
