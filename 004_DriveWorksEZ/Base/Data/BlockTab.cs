/*
 * Settable IBlockTab read from the model data; SubTabs has no setter and starts empty, so it is
 * filled in place.
 */
using System.Collections.Generic;

namespace DriveWorksEZ.Base.Data
{
	public class BlockTab : IBlockTab
	{
		public int Id { get; set; }

		public string Name { get; set; }

		public int TabType { get; set; }

		public int OrderId { get; set; }

		public List<IBlockSubTab> SubTabs { get; } = new List<IBlockSubTab>();
	}
}
