namespace DriveWorksEZ.Base.Serialize
{
	/// <summary>
	/// A status register of the drive model, as stored in the project file.
	/// </summary>
	public class SerialSpecialParameter
	{
		public SerialSpecialParameter()
		{
		}

		public SerialSpecialParameter(IParameter parameter)
		{
			Address = parameter.Name;
			Register = parameter.RegisterNumber;
			Value = parameter.CurrentValue.ToString();
		}

		public string Address { get; set; }

		public int Register { get; set; }

		public string Value { get; set; }
	}
}
