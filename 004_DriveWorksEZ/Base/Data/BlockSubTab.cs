/*
 * Settable IBlockSubTab that fills DriveModelDatabase's BlockSubTabs list.
 */
namespace DriveWorksEZ.Base.Data
{
	public class BlockSubTab : IBlockSubTab
	{
		public int Id { get; set; }

		public int BlockTabId { get; set; }

		public string Name { get; set; }

		public int OrderId { get; set; }
	}
}
