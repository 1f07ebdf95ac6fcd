/*
 * Outcome of connecting, returned by IDriveStateEngine's Connect and VerifyConnection.
 */
namespace DriveWorksEZ.Enums
{
	public enum ConnectResult
	{
		Success,
		Failure,
		OpenConnectionFailed,
		ProductNotSupported,
		PlatformNotSupported,
		DriveWorksNotEnabled,
		HardwareDonglePresent,
		SimulationEngineInitFailure,
		BeijerLicenseFailure
	}
}
