/*
 * How a parameter's value is shown: decimal, signed or hexadecimal.
 */
namespace DriveWorksEZ.Base
{
	public enum ValueDisplayType
	{
		Decimal,
		Signed,
		Hexadecimal
	}
}
