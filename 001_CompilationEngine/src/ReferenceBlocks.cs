using System.Collections.Generic;
using System.Linq;

namespace Compilation.Engine
{
	/// <summary>
	/// One reference block per template block. The drive holds each block once, so it remembers which block
	/// number last wrote each input port until the block's output is read.
	/// </summary>
	public class ReferenceBlocks
	{
		private readonly List<Block> blocks;

		private readonly Dictionary<(int BlockId, int PortId), int> usedPorts = new Dictionary<(int BlockId, int PortId), int>();

		public ReferenceBlocks(List<Block> blocks)
		{
			this.blocks = blocks;
		}

		public Block GetReferenceBlock(int blockId)
		{
			return blocks.FirstOrDefault(b => b.Id == blockId);
		}

		/// <summary>
		/// The reference port carrying a register value, among output ports or among input ports.
		/// </summary>
		public Port GetPortByValue(int value, bool outputPort)
		{
			return outputPort
				? blocks.Select(b => b.OutputPort).FirstOrDefault(p => p?.Value == value)
				: blocks.Where(b => b.InputPorts != null).SelectMany(b => b.InputPorts).FirstOrDefault(p => p.Value == value);
		}

		/// <summary>
		/// The number of the block that wrote this port since the block's output was last read, if any.
		/// </summary>
		public int? GetUsedPortBlockNumber(int blockId, int portId)
		{
			return usedPorts.TryGetValue((blockId, portId), out var blockNumber) ? blockNumber : (int?)null;
		}

		public void MarkUsedReferencePort(int blockId, int blockNumber, int portId)
		{
			usedPorts[(blockId, portId)] = blockNumber;
		}

		public void ClearReferencePorts(int blockId)
		{
			foreach (var key in usedPorts.Keys.Where(k => k.BlockId == blockId).ToList())
			{
				usedPorts.Remove(key);
			}
		}

		public void ClearAllReferencePorts()
		{
			usedPorts.Clear();
		}
	}
}
