// Stand-in for a drive: what the simulated drive tells of itself, taken by its caller from the drive-model data.
namespace DriveSimulator
{
	public class SimulatedDriveModel
	{
		public string ProductCode { get; set; }

		/// <summary>
		/// The first register of the product code, two ASCII characters a register.
		/// </summary>
		public int ProductCodeRegister { get; set; }

		public int Platform { get; set; }

		/// <summary>
		/// -1 when the drive model has no platform register.
		/// </summary>
		public int PlatformRegister { get; set; } = -1;

		public int StatusRegister { get; set; }

		public int CpuLoadRegister { get; set; }
	}
}
