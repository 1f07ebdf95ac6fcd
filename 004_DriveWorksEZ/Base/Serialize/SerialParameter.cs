namespace DriveWorksEZ.Base.Serialize
{
	/// <summary>
	/// A parameter written to the drive by a download, as stored in the project file.
	/// </summary>
	public class SerialParameter
	{
		public SerialParameter()
		{
		}

		public SerialParameter(IParameter parameter)
		{
			Address = parameter.Name;
			Register = parameter.RegisterNumber;
			Value = (ushort)parameter.CurrentValue;
		}

		public string Address { get; set; }

		public int Register { get; set; }

		public ushort Value { get; set; }
	}
}
