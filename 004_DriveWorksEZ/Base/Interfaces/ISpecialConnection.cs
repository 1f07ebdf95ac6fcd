namespace DriveWorksEZ.Base
{
	/// <summary>
	/// A register the drive handles itself: a subroutine's or a temporary register, with the values read from and written to it.
	/// </summary>
	public interface ISpecialConnection
	{
		SpecialConnectionType Type { get; }

		string Id { get; }

		int WriteValue { get; }

		int ReadValue { get; }
	}
}
