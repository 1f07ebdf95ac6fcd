/*
 * Settable implementation of IScanTimeConnectionLimit, so a scan time's limits can be filled in
 * property by property.
 */
namespace DriveWorksEZ.Base.Models
{
	public class ScanTimeConnectionLimit : IScanTimeConnectionLimit
	{
		public int SelectValue { get; set; }

		public int MaxConnections { get; set; }

		public int SingleStepMultiplier { get; set; }

		public bool AvailableInStandard { get; set; }
	}
}
