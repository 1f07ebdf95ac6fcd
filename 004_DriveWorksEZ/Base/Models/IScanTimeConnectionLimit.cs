namespace DriveWorksEZ.Base.Models
{
	/// <summary>
	/// A scan time the drive model offers (SelectValue, in ms) and the connections it allows.
	/// </summary>
	public interface IScanTimeConnectionLimit
	{
		int SelectValue { get; }

		int MaxConnections { get; }

		/// <summary>
		/// Simulation steps that make one scan.
		/// </summary>
		int SingleStepMultiplier { get; }

		bool AvailableInStandard { get; }
	}
}
