/*
 * One drive parameter: its register, display type, limits, default and current value, and whether
 * it is hidden.
 */
namespace DriveWorksEZ.Base
{
	public class ParameterInfo : IParameter
	{
		public string Name { get; set; }

		public int RegisterNumber { get; set; }

		public ValueDisplayType ValueDisplayType { get; set; }

		public int CurrentValue { get; set; }

		public int DefaultValue { get; set; }

		public int MinValue { get; set; }

		public int MaxValue { get; set; }

		public bool IsHidden { get; set; }

		public ushort HiddenSetValue { get; set; }

		/// <summary>
		/// True when the current value lies within the parameter's limits.
		/// </summary>
		public bool IsValid()
		{
			return CurrentValue >= MinValue && CurrentValue <= MaxValue;
		}

		public ParameterInfo Clone()
		{
			// MemberwiseClone copies every property, all value types or strings, so changing the
			// copy never touches the original.
			return (ParameterInfo)MemberwiseClone();
		}
	}
}
