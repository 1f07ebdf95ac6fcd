namespace DriveWorksEZ.Base
{
	/// <summary>
	/// One connection parameter of a compiled program: the register value written to it and the block port it stands for.
	/// </summary>
	public class CompiledConnector
	{
		public CompiledConnector(int connectionNumber, string parameterId, int registerValue, string registerDescription, int blockId, int blockNumber, int portId)
		{
			ConnectionNumber = connectionNumber;
			ParameterId = parameterId;
			RegisterValue = registerValue;
			RegisterDescription = registerDescription;
			BlockId = blockId;
			BlockNumber = blockNumber;
			PortId = portId;
		}

		public int ConnectionNumber { get; set; }

		public string ParameterId { get; set; }

		public int RegisterValue { get; set; }

		public string RegisterDescription { get; set; }

		public int BlockId { get; set; }

		public int BlockNumber { get; set; }

		public int PortId { get; set; }
	}
}
