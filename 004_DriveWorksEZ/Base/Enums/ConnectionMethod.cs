/*
 * Ways of reaching a drive, including the simulated one, plus None.
 */
namespace DriveWorksEZ.Base
{
	public enum ConnectionMethod
	{
		None,
		Ethernet,
		USB,
		Simulation
	}
}
