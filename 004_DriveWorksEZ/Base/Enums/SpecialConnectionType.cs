/*
 * Kinds of SpecialConnection: a subroutine or a temporary register.
 */
namespace DriveWorksEZ.Base
{
	public enum SpecialConnectionType
	{
		Subroutine,
		TemporaryRegister
	}
}
