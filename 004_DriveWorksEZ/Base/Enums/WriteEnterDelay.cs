/*
 * Write delays whose numeric values are their lengths in milliseconds.
 */
namespace DriveWorksEZ.Base.Enums
{
	public enum WriteEnterDelay
	{
		Delay2000Ms = 2000,
		Delay5000Ms = 5000
	}
}
