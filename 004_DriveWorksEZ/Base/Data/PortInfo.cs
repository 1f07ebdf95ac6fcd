namespace DriveWorksEZ.Base.Data
{
	/// <summary>
	/// A block port that needs a temporary register, and the port that feeds it.
	/// </summary>
	public class PortInfo
	{
		public PortInfo(int blockNumber, int portId)
		{
			BlockNumber = blockNumber;
			PortId = portId;
		}

		public int BlockNumber { get; set; }

		public int PortId { get; set; }

		public int ConnectedBlockNumber { get; set; }

		public int ConnectedPortId { get; set; }
	}
}
