/*
 * States of the drive connection, from uninitialized to monitoring.
 */
namespace DriveWorksEZ.Base
{
	public enum DriveState
	{
		Uninitialized,
		Offline,
		Idle,
		MonitoringDrive
	}
}
