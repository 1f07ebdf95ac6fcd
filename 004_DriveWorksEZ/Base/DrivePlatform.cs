namespace DriveWorksEZ.Base
{
	/// <summary>
	/// Platform numbers as the drive reports them.
	/// </summary>
	public static class DrivePlatform
	{
		/// <summary>
		/// No platform known.
		/// </summary>
		public const int None = 0;
	}
}
