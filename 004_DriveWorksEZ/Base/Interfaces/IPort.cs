/*
 * Read-only view of a port: its id, type, number, value and description.
 */
namespace DriveWorksEZ.Base
{
	public interface IPort
	{
		int Id { get; }

		PortType Type { get; }

		int Number { get; }

		int Value { get; }

		string Description { get; }
	}
}
