/*
 * Result of ICommunicationEngine.Initialize: SUCCESS or the cause of failure.
 */
namespace DriveWorksEZ.Base.Enums
{
	public enum CommunicationInitializeResult
	{
		SUCCESS,
		HARDWARE_DONGLE_DETECTED,
		SIMULATION_ENGINE_INIT_FAILURE,
		BEIJER_LICENSE_FAILURE
	}
}
