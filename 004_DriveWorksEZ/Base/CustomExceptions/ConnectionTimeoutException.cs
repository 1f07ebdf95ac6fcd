using System;

namespace DriveWorksEZ.Base.CustomExceptions
{
	/// <summary>
	/// The drive did not answer within the connection's timeout.
	/// </summary>
	public class ConnectionTimeoutException : Exception
	{
		public ConnectionTimeoutException(string message) : base(message)
		{
		}
	}
}
