using DriveWorksEZ.Base.Data;
using DriveWorksEZ.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace DriveWorksEZ.Base
{
	[InheritedExport]
	public interface ICompilationEngine
	{
		event EventHandler<double> UploadProgressChanged;

		event EventHandler<UploadStage> UploadDescriptionChanged;

		/// <summary>
		/// Takes the same collections that IDatabaseEngine returns for blocks, special connections
		/// and connection parameters.
		/// </summary>
		bool Initialize(IEnumerable<IBlock> templateBlocks, IEnumerable<ISpecialConnection> tempRegisters, IEnumerable<string> connectionParamIds);

		bool Deinitialize();

		IEnumerable<CompilationError> PreCompile(List<BlockGroup> blockGroups);

		CompilationResult CompileConnections(List<BlockGroup> blockGroups, int maxConnections, int selectedScanTime, int compilerMode);

		/// <summary>
		/// Check the result's Errors: the program is only usable when that list is empty.
		/// </summary>
		UploadedProgram Decompile(List<UploadedConnector> connectors, List<SubroutinePortInfo> availableSubroutines);
	}
}
