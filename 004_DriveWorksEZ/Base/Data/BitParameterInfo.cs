using System.Collections.Generic;

namespace DriveWorksEZ.Base.Data
{
	/// <summary>
	/// A setting held in some bits of a base parameter, with the choices for those bits.
	/// </summary>
	public class BitParameterInfo
	{
		public int Id { get; set; }

		public string Name { get; set; }

		public string BaseParameterName { get; set; }

		public int RegisterNumber { get; set; }

		public int BitMask { get; set; }

		public List<BitSelectionInfo> Selections { get; set; } = new List<BitSelectionInfo>();
	}
}
