/*
 * Kinds of block, as Input, Oper and Output values.
 */
namespace DriveWorksEZ.Base.Enums
{
	public enum BlockType
	{
		Input,
		Oper,
		Output
	}
}
