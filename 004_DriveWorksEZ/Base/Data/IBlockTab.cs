using System.Collections.Generic;

namespace DriveWorksEZ.Base.Data
{
	/// <summary>
	/// A tab of the block palette; TabType holds a TabType value.
	/// </summary>
	public interface IBlockTab
	{
		int Id { get; }

		string Name { get; }

		int TabType { get; }

		int OrderId { get; }

		/// <summary>
		/// Filled by the program with the tab's sub-tabs in use.
		/// </summary>
		List<IBlockSubTab> SubTabs { get; }
	}
}
