using System.Collections.Generic;
using System.Drawing;

namespace DriveWorksEZ.Base
{
	public interface IBlock
	{
		int Id { get; }

		int Number { get; }

		string DisplayName { get; }

		bool UseOnce { get; }

		PointF Position { get; }

		IEnumerable<IPort> Ports { get; set; }
	}
}
