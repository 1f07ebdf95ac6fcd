/*
 * Joins a source block's port to a target block's port; LiveData is settable.
 */
namespace DriveWorksEZ.Base
{
	public interface IBlockLink
	{
		IBlock SourceBlock { get; }

		IBlock TargetBlock { get; }

		IPort SourcePort { get; }

		IPort TargetPort { get; }

		string LiveData { get; set; }
	}
}
