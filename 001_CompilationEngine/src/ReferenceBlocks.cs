using DriveWorksEZ.Base;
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
		private readonly List<Block> blocks = new List<Block>();

		private readonly Dictionary<(int BlockId, int PortId), int> usedPorts = new Dictionary<(int BlockId, int PortId), int>();

		public ReferenceBlocks(IEnumerable<IBlock> templateBlocks)
		{
			foreach (var template in templateBlocks)
			{
				var block = new Block(template.Id, 0, template.DisplayName, template.UseOnce, template.Position, 0);
				foreach (var port in template.Ports)
				{
					var referencePort = new Port(port.Id, port.Type, port.Number, port.Value, port.Description, block);
					if (port.Type.IsOutputPort())
					{
						block.OutputPort ??= referencePort;
					}
					else if (port.Type.IsInputPort())
					{
						(block.InputPorts ??= new List<Port>()).Add(referencePort);
					}
				}
				blocks.Add(block);
			}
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
