/*
 * A palette sub-tab: its id, parent tab id, name and order.
 */
namespace DriveWorksEZ.Base.Data
{
	public interface IBlockSubTab
	{
		int Id { get; }

		int BlockTabId { get; }

		string Name { get; }

		int OrderId { get; }
	}
}
