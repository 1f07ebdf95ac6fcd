namespace DriveWorksEZ.Base
{
	/// <summary>
	/// A drive parameter: where it lives on the drive and the value the project holds for it.
	/// </summary>
	public interface IParameter
	{
		string Name { get; }

		int RegisterNumber { get; }

		ValueDisplayType ValueDisplayType { get; }

		int CurrentValue { get; set; }

		int DefaultValue { get; }

		bool IsHidden { get; }

		ushort HiddenSetValue { get; }

		bool IsValid();
	}
}
