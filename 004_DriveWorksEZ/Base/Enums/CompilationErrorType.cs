/*
 * Kinds of problem reported when compiling a program of blocks.
 */
namespace DriveWorksEZ.Enums
{
	public enum CompilationErrorType
	{
		NoOperationBlocks,
		DuplicateDeck4Block,
		UnconnectedOperationBlock,
		NotEnoughRoom,
		CouldNotRectifyDuplicates,
		NotEnoughParameters
	}
}
