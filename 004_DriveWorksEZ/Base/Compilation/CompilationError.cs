/*
 * Describes one compilation error by its type and data, placed by page and block number; the
 * two-argument constructor sets both numbers to 0.
 */
using DriveWorksEZ.Enums;

namespace DriveWorksEZ.Base
{
	public class CompilationError
	{
		public CompilationError(CompilationErrorType errorType, string errorData)
			: this(0, 0, errorType, errorData)
		{
		}

		public CompilationError(int pageNumber, int blockNumber, CompilationErrorType errorType, string errorData)
		{
			PageNumber = pageNumber;
			BlockNumber = blockNumber;
			ErrorMessageType = errorType;
			ErrorData = errorData;
		}

		public int PageNumber { get; set; }

		public int BlockNumber { get; set; }

		public CompilationErrorType ErrorMessageType { get; set; }

		public string ErrorData { get; set; }
	}
}
