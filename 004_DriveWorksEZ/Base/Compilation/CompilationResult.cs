/*
 * Carries a compilation's outcome. The constructor taking an error type keeps only that type and
 * the connectors and leaves Successful false. The other constructor stores the connectors,
 * compiled connections, temporary register connections, checksum and next available register, and
 * sets Successful true. Successful is fixed at construction, but every other property stays
 * settable afterwards.
 */
using DriveWorksEZ.Enums;
using System.Collections.Generic;

namespace DriveWorksEZ.Base
{
	public class CompilationResult
	{
		/// <summary>
		/// Connections, temporary register connections, checksum and next available register stay
		/// null here.
		/// </summary>
		public CompilationResult(CompilationErrorType errorType, List<CompiledConnector> compiledConnectors)
		{
			CompilationErrorType = errorType;
			CompiledConnectors = compiledConnectors;
			Successful = false;
		}

		public CompilationResult(List<CompiledConnector> compiledConnectors, List<CompiledConnection> compiledConnections, List<CompiledConnection> tempRegisterConnections, byte[] checkSum, string nextAvailableRegister)
		{
			CompiledConnectors = compiledConnectors;
			CompiledConnections = compiledConnections;
			TempRegisterConnections = tempRegisterConnections;
			CheckSum = checkSum;
			NextAvailableRegister = nextAvailableRegister;
			Successful = true;
		}

		/// <summary>
		/// True when the result carries no error.
		/// </summary>
		public bool Successful { get; }

		/// <summary>
		/// Why the program did not compile; read only when Successful is false.
		/// </summary>
		public CompilationErrorType CompilationErrorType { get; set; }

		public List<CompiledConnector> CompiledConnectors { get; set; }

		public List<CompiledConnection> CompiledConnections { get; set; }

		public List<CompiledConnection> TempRegisterConnections { get; set; }

		public byte[] CheckSum { get; set; }

		public string NextAvailableRegister { get; set; }
	}
}
