using DmcLib.Logging;
using DriveWorksEZ.Base;
using DriveWorksEZ.Base.Data;
using DriveWorksEZ.Base.Enums;
using DriveWorksEZ.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Compilation.Engine
{
	public class CompilationEngine : ICompilationEngine
	{
		public event EventHandler<double> UploadProgressChanged;

		public event EventHandler<UploadStage> UploadDescriptionChanged;

		private ReferenceBlocks referenceBlocks;

		private List<ISpecialConnection> specialConnections;

		private List<ISpecialConnection> subRoutineRegisters;

		private List<ISpecialConnection> temporaryRegisters;

		private List<string> connectionParameterIds;

		private int compilerMode;

		private readonly List<PortInfo> temporaryRegisterPortInfo = new List<PortInfo>();

		/// <summary>
		/// Initializes this instance of the compilation engine with the borrowed libraries and constant data.
		/// </summary>
		public bool Initialize(IEnumerable<IBlock> templateBlocks, IEnumerable<ISpecialConnection> tempRegisters, IEnumerable<string> connectionParamIds)
		{
			this.referenceBlocks = new ReferenceBlocks(GetBlockMap(templateBlocks, Enumerable.Empty<IBlockLink>(), 0));

			// Initialize our special connections arrays.
			specialConnections = tempRegisters.ToList();
			subRoutineRegisters = specialConnections.Where(t => t.Type == SpecialConnectionType.Subroutine).ToList();
			temporaryRegisters = specialConnections.Where(t => t.Type == SpecialConnectionType.TemporaryRegister).ToList();

			// Assign the connection parameters.
			this.connectionParameterIds = connectionParamIds.ToList();

			return true;
		}

		/// <summary>
		/// Deinitializes this instance of the compilation engine and releases any borrowed memory and services.
		/// </summary>
		public bool Deinitialize()
		{
			this.referenceBlocks = null;
			this.specialConnections = null;
			this.subRoutineRegisters = null;
			this.temporaryRegisters = null;
			this.connectionParameterIds = null;
			return true;
		}

		/// <summary>
		/// Perform a null or connection check on the program before trying to compile.
		/// </summary>
		public IEnumerable<CompilationError> PreCompile(List<BlockGroup> blockGroups)
		{
			List<CompilationError> result = new List<CompilationError>();

			List<List<Block>> blockMaps = new List<List<Block>>();
			foreach (var group in blockGroups)
			{
				blockMaps.Add(GetBlockMap(group.Blocks, group.Links, group.PageNumber));
			}

			// Check if there are program blocks present.
			bool programContainsOperationBlock = false;
			foreach (List<Block> blockMap in blockMaps)
			{
				if (blockMap.Any())
				{
					programContainsOperationBlock = true;
					break;
				}
			}

			if (!programContainsOperationBlock)
				result.Add(new CompilationError(CompilationErrorType.NoOperationBlocks, string.Empty));

			// Check for duplicate ids of deck four blocks and e-blocks.
			List<IGrouping<int, Block>> duplicateBlocks = blockMaps.SelectMany(bm => bm).Where(b => b.UseOnce).GroupBy(b => b.Id).ToList();

			if (duplicateBlocks.Any(g => g.Count() > 1))
				foreach (var block in duplicateBlocks.Where(g => g.Count() > 1))
				{
					var lastBlock = block.Last();
					result.Add(new CompilationError(lastBlock.PageNumber, lastBlock.Number, CompilationErrorType.DuplicateDeck4Block, lastBlock.DisplayName));
				}

			// Check that all blocks in this program are connected properly. i.e. all ports are filled.
			foreach (List<Block> blockMap in blockMaps)
			{
				// A block is unconnected if its output feeds nothing or any one of its inputs has
				// no source.
				var unconnectedBlocks = blockMap.Where(b => (b.OutputPort != null && b.OutputPort.ConnectedPorts.Count == 0)
															|| ((b.InputPorts != null) && b.InputPorts.Any(ip => ip.ConnectedPorts.Count == 0))).ToList();

				foreach (Block block in unconnectedBlocks)
				{
					result.Add(new CompilationError(block.PageNumber, block.Number, CompilationErrorType.UnconnectedOperationBlock, block.DisplayName));
				}
			}

			return result;
		}

		/// <summary>
		/// Compiles the block connections into compiled connectors which have properties required for encoding.
		/// </summary>
		/// <remarks>
		/// Co-routines are seperated into standard connections and special connections. 
		/// Special connections are treated differently in that they are handled by the machine rather than included in the program code.
		/// </remarks>
		public CompilationResult CompileConnections(List<BlockGroup> blockGroups, int maxConnections, int selectedScanTime, int compilerMode)
		{
			var compiledConnectors = new List<CompiledConnector>();
			var compiledConnections = new List<CompiledConnection>();
			var tempRegisterConnections = new List<CompiledConnection>();

			this.compilerMode = compilerMode;
			
			// Process subroutines first.
			foreach (var blockGroup in blockGroups.Where(g => g.IsSubroutine))
			{
				var result = CompileBlockGroup(blockGroup, compiledConnectors, compiledConnections, tempRegisterConnections);
				if (result != null)
				{
					return result;
				}
			}

			// Process the rest of the groups.
			foreach (var blockGroup in blockGroups.Where(g => !g.IsSubroutine))
			{
				var result = CompileBlockGroup(blockGroup, compiledConnectors, compiledConnections, tempRegisterConnections);
				if (result != null)
				{
					return result;
				}
			}

			// If we are out of room for the connections, return an error to notify the user the program will not fit.
			if ((compiledConnectors.Count / 2) > maxConnections)
				return new CompilationResult(CompilationErrorType.NotEnoughRoom, compiledConnectors);

			// Create a checksum for verification after the program has uploaded.
			byte[] checkSum;
			using (MD5 md5 = MD5.Create())
			{
				byte[] scanTimeBytes = BitConverter.GetBytes(selectedScanTime);
				// The hash covers the scan time, then every register value in connector order, so
				// reordering connectors or changing the scan time changes the checksum.
				byte[] connectorBytes = compiledConnectors.SelectMany(conn => BitConverter.GetBytes(conn.RegisterValue)).ToArray();

				List<byte> values = new List<byte>();
				values.AddRange(scanTimeBytes);
				values.AddRange(connectorBytes);

				checkSum = md5.ComputeHash(values.ToArray());
			}

			// The next free register is the parameter id after the last connector's. This holds
			// only while connectors stay sorted by connection number with parameter ids in list
			// order.
			var nextRegister = GetNextRegister(compiledConnectors.LastOrDefault());

			return new CompilationResult(compiledConnectors, compiledConnections, tempRegisterConnections, checkSum, nextRegister);
		}

		/// <summary>
		/// Evaluates which Connection Parameter is following the provided compiled connection in the list.
		/// </summary>
		/// <param name="compiledConnector">The compiled connector for which to find the next parameter.</param>
		private string GetNextRegister(CompiledConnector compiledConnector)
		{
			// Returns null when the connector's parameter is the last id in the list, or when it
			// is the last but one and the list is empty. An empty connector list yields a null
			// argument here, and the first id is returned.
			return connectionParameterIds.ElementAtOrDefault(connectionParameterIds.IndexOf(compiledConnector?.ParameterId) + 1);
		}

		public UploadedProgram Decompile(List<UploadedConnector> connectors, List<SubroutinePortInfo> availableSubroutines)
		{
			referenceBlocks.ClearAllReferencePorts();

			var decompilationEngine = new DecompilationEngine(referenceBlocks, availableSubroutines, subRoutineRegisters, temporaryRegisters);
			decompilationEngine.SetupConnections(connectors);
			decompilationEngine.ProgressChanged += (sender, progress) => UploadProgressChanged?.Invoke(this, progress);
			UploadDescriptionChanged?.Invoke(this, UploadStage.Decompile);

			return decompilationEngine.Decompile();
		}

		private CompilationResult CompileBlockGroup(BlockGroup blockGroup,
													 List<CompiledConnector> compiledConnectors, 
													 List<CompiledConnection> compiledConnections, 
													 List<CompiledConnection> tempRegisterConnections)
		{
			// Create an object that accurately represents each blocks location relative to its ports and number for its connections.
			var blockMap = GetBlockMap(blockGroup.Blocks, blockGroup.Links, blockGroup.PageNumber);

			// Reset the referenceblocks to have no ports used
			referenceBlocks.ClearAllReferencePorts();

			// Remove port info referenced in past compiles, so ports are rescanned for their exact info
			temporaryRegisterPortInfo.Clear();

			// Build a list of chains that can be evaluated for connection numbers starting from the output.
			var blockChains = GetBlockChains(blockMap);

			try
			{
				// Evaluates the output chain for connection numbers
				var groupCompiledConnectors = new List<CompiledConnector>();
				foreach (var chain in blockChains)
				{
					var firstOutputBlock = chain.FirstOrDefault(b => b.Type == BlockType.Output);
					// The start number includes connectors from groups already compiled, so
					// numbering carries on across groups and subroutines take the lowest parameter
					// ids.
					groupCompiledConnectors.AddRange(ProcessChain(firstOutputBlock, compiledConnectors.Count + groupCompiledConnectors.Count));
				}

				// Check for errors in compilation that would lead to improper compilation.
				// E.g. using a co-routine from a program that doesn't contain the co-routine.
				groupCompiledConnectors = RectifyDuplicateBlocks(groupCompiledConnectors);
				if (groupCompiledConnectors == null)
					return new CompilationResult(CompilationErrorType.CouldNotRectifyDuplicates, null);

				// Assign the compiled connection parameters to their correct parameter id and handle subroutine connections.
				groupCompiledConnectors = ReassignConnectionParameters(groupCompiledConnectors);
				if (groupCompiledConnectors == null)
					return new CompilationResult(CompilationErrorType.NotEnoughRoom, null);

				// Prepare to output connector code by sorting by connection number.
				groupCompiledConnectors = groupCompiledConnectors.OrderBy(c => c.ConnectionNumber).ToList();

				// Connectors come in pairs after sorting: an even index is the source output port
				// and the odd index after it is the port it feeds. An odd count leaves the last
				// connector unpaired, and the loop skips it.
				for (var i = 0; i < (groupCompiledConnectors.Count / 2); ++i)
				{
					var connection = blockGroup.Links.FirstOrDefault(l => (l.SourceBlock.Id == groupCompiledConnectors[2 * i].BlockId
																				&& l.TargetBlock.Id == groupCompiledConnectors[2 * i + 1].BlockId
																				&& l.SourceBlock.Number == groupCompiledConnectors[2 * i].BlockNumber
																				&& l.TargetBlock.Number == groupCompiledConnectors[2 * i + 1].BlockNumber
																				&& l.SourcePort.Id == groupCompiledConnectors[2 * i].PortId
																				&& l.TargetPort.Id == groupCompiledConnectors[2 * i + 1].PortId));

					if (connection != null)
					{
						// This is a true connection from one block to another block.	
						compiledConnections.Add(new CompiledConnection(groupCompiledConnectors[2 * i], groupCompiledConnectors[2 * i + 1], connection));
					}
					else if (groupCompiledConnectors[2 * i + 1].BlockId == 0) // BlockId of 0 indicates this is a special connection to a temp register.
					{
						var sourceConnector = groupCompiledConnectors[2 * i];
						var targetConnector = groupCompiledConnectors[2 * i + 1];

						// Temporary Registers will not have a block link, so we define one to make things easier. 
						// But first, we need to locate the temporary register port const to retrieve the exact source and target blocks for assembling the connection.
						PortInfo tempPort = temporaryRegisterPortInfo.FirstOrDefault(p => p.ConnectedBlockNumber == sourceConnector.BlockNumber
																						&& p.ConnectedPortId == sourceConnector.PortId);

						if (tempPort != null)
						{
							IBlockLink tempLink = blockGroup.Links.FirstOrDefault(l =>
											(l.SourceBlock.Number == tempPort.ConnectedBlockNumber
											&& l.TargetBlock.Number == tempPort.BlockNumber));

							// Now we have a true representation of two blocks for our connection.
							tempRegisterConnections.Add(new CompiledConnection(sourceConnector, targetConnector, tempLink));
						}
					}
				}

				compiledConnectors.AddRange(groupCompiledConnectors);

				return null;
			}
			catch (System.ApplicationException)
			{
				// Thrown when there are not enough connection parameters for this program.
				return new CompilationResult(CompilationErrorType.NotEnoughParameters, null);
			}
		}

		private List<CompiledConnector> RectifyDuplicateBlocks(List<CompiledConnector> compiledConnectors)
		{
			// Recitfying the connectors helps us verify that a co-routine connection will load correctly in the machine. 
			// Because co-routines can be in use when not contained program, it's important to avoid those situations as much as possible. There is no danger in this situation though.
			var registerEnumerator = temporaryRegisters.GetEnumerator();

			foreach (PortInfo portInfo in temporaryRegisterPortInfo)
			{
				registerEnumerator.MoveNext();
				var tempRegister = registerEnumerator.Current;

				if (tempRegister == null)
					return null;

				// We search for an incoming connection from a port that the special temporary register has defined.
				// It will always be the read value, rather than the write value of the co-routine about to be check for duplication.
				var inputConnector = compiledConnectors.FirstOrDefault(c => c.BlockNumber == portInfo.BlockNumber && c.PortId == portInfo.PortId);

				if (inputConnector != null)
				{
					// Index strictly, before we manipulate it.
					int portIndex = compiledConnectors.IndexOf(inputConnector);

					// Set the PortInfo's connector info.
					// The block number is used because of the location mapping. The y value of the internal block is always constant, regardless of the blocks it's contained within.
					portInfo.ConnectedPortId = compiledConnectors[portIndex - 1].PortId;
					portInfo.ConnectedBlockNumber = compiledConnectors[portIndex - 1].BlockNumber;

					// Replace the input connector with one that carries the temporary register's write value.
					compiledConnectors[portIndex] = new CompiledConnector(inputConnector.ConnectionNumber - 1,
																			connectionParameterIds[inputConnector.ConnectionNumber - 1],
																			tempRegister.WriteValue,
																			string.Format("Temporary Register {0} Write", tempRegister.Id),
																			0,
																			0,
																			0);

					// Insert a new connector before the block's output connector, carrying the temporary register's read value.
					var referenceBlock = referenceBlocks.GetReferenceBlock(inputConnector.BlockId);
					if (referenceBlock != null)
					{
						var outputConnector = compiledConnectors.FirstOrDefault(c => c.BlockNumber == inputConnector.BlockNumber && c.PortId == referenceBlock.OutputPort.Id);

						if (outputConnector != null)
						{
							portIndex = compiledConnectors.IndexOf(outputConnector);

							// Inserting the read connector at the output's index places it just
							// before the block's output. The original input connector is then put
							// back after it, so each rectified port adds two connectors.
							compiledConnectors.Insert(portIndex,
														new CompiledConnector(outputConnector.ConnectionNumber - 1,
																				connectionParameterIds[outputConnector.ConnectionNumber - 1],
																				tempRegister.ReadValue,
																				string.Format("Temporary Register {0} Read", tempRegister.Id),
																				0,
																				0,
																				0));

							// Insert one last time to close the gap where we replaced the original incoming connector.
							compiledConnectors.Insert(portIndex + 1, inputConnector);
						}
					}
				}
			}

			// Rectify the connection numbers.
			var connectionNumbers = compiledConnectors.Select(c => c.ConnectionNumber).ToList();
			var connectionNumber = connectionNumbers.Any() ? connectionNumbers.Min() : 0;
			for (var i = 0; i < compiledConnectors.Count; i++, connectionNumber++)
			{
				compiledConnectors[i].ConnectionNumber = connectionNumber;
			}

			return compiledConnectors;
		}

		/// <summary>
		/// Processes a connector terminal chain until all operation block ports have an assigned connection number. 
		/// </summary>
		private List<CompiledConnector> ProcessChain(Block perspectiveBlock, int currentNumberOfCompiledConnections)
		{
			var result = new List<CompiledConnector>();

			// A block whose output is already compiled, reached again through another of its sources, and an output
			// block with all inputs filled, are not processed again.
			if (!perspectiveBlock.IsProcessed && ((perspectiveBlock.Type != BlockType.Output) || perspectiveBlock.InputPorts.Any(p => p.IsProcessed == false)))
			{
				// Processing has naturally led to the opportunity for a Co-routine connection
				if ((perspectiveBlock.InputPorts == null) || perspectiveBlock.InputPorts.All(p => p.IsProcessed == true))
				{
					referenceBlocks.ClearReferencePorts(perspectiveBlock.Id);

					var currentPort = perspectiveBlock.OutputPort;

					var connectedPorts = perspectiveBlock.OutputPort.ConnectedPorts;

					currentPort.IsProcessed = true;

					// OrderByDescending on a bool puts true first, so targets whose block has no
					// output port, such as output blocks, are emitted before targets that feed
					// further operations.
					var orderedPorts = connectedPorts.OrderByDescending(e => e?.AssociatedBlock?.OutputPort == null);

					foreach (var connectedPort in orderedPorts)
					{
						// Each connection uses two parameter ids, so at least two must be left.
						// Running out throws ApplicationException, which CompileBlockGroup reports
						// as NotEnoughParameters.
						if (connectionParameterIds.Count >= (currentNumberOfCompiledConnections + 2))
						{
							result.Add(new CompiledConnector(++currentNumberOfCompiledConnections,
								 connectionParameterIds[currentNumberOfCompiledConnections - 1],
								 currentPort.Value,
								 currentPort.Description,
								 currentPort.AssociatedBlock.Id,
								 currentPort.AssociatedBlock.Number,
								 currentPort.Id));
							result.Add(new CompiledConnector(++currentNumberOfCompiledConnections,
								 connectionParameterIds[currentNumberOfCompiledConnections - 1],
								 connectedPort.Value,
								 connectedPort.Description,
								 connectedPort.AssociatedBlock.Id,
								 connectedPort.AssociatedBlock.Number,
								 connectedPort.Id));
						}
						else
						{
							throw new System.ApplicationException("Database does not contain enough connection parameters for this program.");
						}

						connectedPort.IsProcessed = true;

						// A non-null result means this reference port was already used by another
						// block instance. That port then needs a temporary register, and
						// RectifyDuplicateBlocks handles it later.
						var usedBlockNum = referenceBlocks.GetUsedPortBlockNumber(connectedPort.AssociatedBlock.Id, connectedPort.Id);
						if (usedBlockNum != null)
							temporaryRegisterPortInfo.Add(new PortInfo(usedBlockNum.Value, connectedPort.Id));

						// The the port id to the reference block to distinguish which port is being used for each connection. 
						referenceBlocks.MarkUsedReferencePort(connectedPort.AssociatedBlock.Id, connectedPort.AssociatedBlock.Number, connectedPort.Id);
					}

					// The recursion passes the counter value from after this block's pairs.
					// Sibling branches each start from that same value, so their numbers can
					// overlap until RectifyDuplicateBlocks renumbers them.
					foreach (var port in connectedPorts)
					{
						result.AddRange(ProcessChain(port.AssociatedBlock, currentNumberOfCompiledConnections));
					}
				}
				else
				{
					// A process chain may occur multiple times with different compiler modes. Some instances use certain modes high numbers that are not supported by current compiler limitations.
					// This fix is a temporary one. Blocks will be processed out of order, but this issue may be addressed in a later edition of this program.
					if (compilerMode > 0)
					{
						var unprocessedInputPorts = new List<Port>();
						unprocessedInputPorts.AddRange(perspectiveBlock.InputPorts.Where(p => !p.IsProcessed));

						if (unprocessedInputPorts.Count > 1)
						{
							List<Port> duplicatePorts = new List<Port>();
							List<Port> singlePorts = new List<Port>();
							foreach (var port in unprocessedInputPorts)
							{
								// A port is counted as a duplicate when its upstream, unprocessed
								// path leads back to a block with the same Id as this one.
								if (CheckPortForDuplicate(port, perspectiveBlock.Id, 0) > 0)
								{
									duplicatePorts.Add(port);
								}
								else
								{
									singlePorts.Add(port);
								}
							}
							if (duplicatePorts.Count > 0)
							{
								duplicatePorts = duplicatePorts.OrderBy(p => p.Number).ToList();
								// Ports that loop back to the same block id are followed first,
								// and ties go to the lowest port number. Only the first connected
								// port of the chosen input is followed.
								result.AddRange(ProcessChain(duplicatePorts[0].ConnectedPorts[0].AssociatedBlock, currentNumberOfCompiledConnections));
							}
							else
							{
								singlePorts = singlePorts.OrderBy(p => p.Number).ToList();
								result.AddRange(ProcessChain(singlePorts[0].ConnectedPorts[0].AssociatedBlock, currentNumberOfCompiledConnections));
							}
						}
						else
						{
							result.AddRange(ProcessChain(unprocessedInputPorts[0].ConnectedPorts[0].AssociatedBlock, currentNumberOfCompiledConnections));
						}
					}
					else
					{
						var unprocessedBranch = GetUnprocessedBranch(perspectiveBlock);

						// Giving preference to  highest layer so that processing continues in the direction of the terminal.
						var highestNLevel = unprocessedBranch.Where(b => !b.IsProcessed).Select(b => b.NLevel).Max();
						var nextBlock = unprocessedBranch.First(b => !b.IsProcessed && b.NLevel == highestNLevel);

						// Start processing for connections on the next deep block.
						result.AddRange(ProcessChain(nextBlock, currentNumberOfCompiledConnections));
					}
				}
			}

			return result;
		}

		private int CheckPortForDuplicate(Port inputPort, int duplicateId, int duplicateCount)
		{
			var connectedBlock = inputPort.ConnectedPorts[0].AssociatedBlock;
			if (connectedBlock.Id == duplicateId)
			{
				++duplicateCount;
				return duplicateCount;
			}
			else if (connectedBlock.InputPorts != null)
			{
				var unprocessedInputPorts = new List<Port>();
				unprocessedInputPorts.AddRange(connectedBlock.InputPorts.Where(p => !p.IsProcessed));

				if (unprocessedInputPorts.Count > 0)
				{
					foreach (var port in unprocessedInputPorts)
					{
						// The running count is passed down and the result added back to it, so
						// counts from nested ports can grow faster than one per match. Callers
						// only check whether the result is above zero.
						duplicateCount += CheckPortForDuplicate(port, duplicateId, duplicateCount);
					}
				}
			}

			return duplicateCount;
		}

		/// <summary>
		/// This method was implemented with the mindset that operation chains attached to an output should be processed in a vertical manner, rather than a horizontal one.
		/// </summary>
		private List<Block> GetUnprocessedBranch(Block perspectiveBlock)
		{
			var result = new List<Block>();

			if (perspectiveBlock.Type != BlockType.Input)
			{
				foreach (var port in perspectiveBlock.InputPorts.Where(p => !p.IsProcessed).OrderBy(p => p.Number))
				{
					foreach (var connectedPort in port.ConnectedPorts)
					{
						result.Add(connectedPort.AssociatedBlock);
					}
				}
			}

			// The list is snapshotted because the loop appends to result. The returned list holds
			// direct inputs first, then deeper blocks, with repeats where branches join.
			foreach (var deeperBlock in result.ToList())
			{
				result.AddRange(GetUnprocessedBranch(deeperBlock));
			}

			return result;
		}

		/// <summary>
		/// Gets a list of block chains in this instance of the program and locates their output blocks. 
		/// Rectification is done to sort groups of chains by their Y positions. 
		/// Currently populates the chain with every possible connection available. This may be subdivided at a later time.
		/// </summary>
		private List<List<Block>> GetBlockChains(List<Block> blockMap)
		{
			var result = new List<List<Block>>();

			// Locate outputs with most rectified chain.
			// Outputs are sorted by ascending Y position, and by X position when a compiler mode is set.
			IOrderedEnumerable<Block> orderedOutputs = blockMap.Where(b => b.Type == BlockType.Output).OrderBy(b => b.Position.Y);

			if (compilerMode > 0)
				orderedOutputs = orderedOutputs.ThenBy(b => b.Position.X);
			var deferredChains = new List<List<Block>>();
			// currently putting most resources towards code density, eventually this loop can be used to sort into chains by optimum connection ranges.
			foreach (var output in orderedOutputs)
			{
				var inputChain = new List<Block> { output };
				var operChain = BuildBlockChain(output, new List<Block>(), compilerMode);
				// A null chain is only returned when compilerMode is above zero. That output is
				// then processed after all the others, where their chains have not reached it yet.
				if (operChain != null)
				{
					inputChain.AddRange(operChain);
					result.Add(inputChain);
				}
				else
				{
					deferredChains.Add(inputChain);
				}
			}

			result.AddRange(deferredChains);
			return result;
		}

		/// <summary>
		/// Creates a list of blocks by processing the links of the parent, i.e. output block, and correctly ordering the blocks by reference location.	
		/// </summary>
		private List<Block> BuildBlockChain(Block perspectiveBlock, List<Block> operChain, int compilerMode, int nLevel = 0)
		{
			var result = new List<Block>();

			if (perspectiveBlock.Type == BlockType.Oper)
				operChain.Add(perspectiveBlock);

			if (perspectiveBlock.Type != BlockType.Input)
			{
				foreach (var port in perspectiveBlock.InputPorts.OrderBy(p => p.Number))
				{
					// Quick fix to break out of chain building if the longest path hasn't been found.
					// Since we are presently using points to determine output orders, paths can be improved.
					if (compilerMode > 0)
					{
						foreach (var connectedPort in port.ConnectedPorts)
						{
							var block = connectedPort.AssociatedBlock;
							if (block.Type == BlockType.Oper)
							{
								// An Oper block feeding the output directly must not also feed
								// another Oper. If it does, chain building for this output is
								// abandoned.
								bool longestPathPresent = !((perspectiveBlock.Type == BlockType.Output) &&
														   block.OutputPort.ConnectedPorts.Any(c => c.AssociatedBlock.Type == BlockType.Oper));

								if (!longestPathPresent)
								{
									return null;
								}
							}
						}
					}
					
					foreach (var connectedPort in port.ConnectedPorts)
					{
						var block = connectedPort.AssociatedBlock;
						if (block.Type == BlockType.Oper)
							block.NLevel = nLevel;
						result.Add(block);
					}
				}
			}

			foreach (var deeperBlock in result.ToList())
			{
				var block = BuildBlockChain(deeperBlock, operChain, compilerMode, nLevel + 1);
				if (block != null)
				{
					result.AddRange(block);
				}
			}

			return result;
		}

		/// <summary>
		/// Converts the Base library's block models to a Block class with Port models which holds extra data specfic to this library. 
		/// Also evaluates link references to their appropriate ports.
		/// </summary>
		private List<Block> GetBlockMap(IEnumerable<IBlock> blockModels, IEnumerable<IBlockLink> linkModels, int pageNumber)
		{
			var result = new List<Block>();

			// Load into block objects.
			foreach (var blockModel in blockModels)
			{
				var block = new Block(blockModel.Id,
									 blockModel.Number,
									 blockModel.DisplayName,
									 blockModel.UseOnce,
									 blockModel.Position,
									 pageNumber);
				var outputPort = blockModel.Ports.FirstOrDefault(p => p.Type.IsOutputPort());
				if (outputPort != null)
				{
					block.OutputPort = new Port(outputPort.Id, outputPort.Type, outputPort.Number, outputPort.Value, outputPort.Description, block);
				}
				var inputPortModels = blockModel.Ports.Where(p => p.Type.IsInputPort()).ToList();
				if (inputPortModels.Any())
				{
					block.InputPorts = new List<Port>();
					foreach (var inputPortModel in inputPortModels)
					{
						block.InputPorts.Add(new Port(inputPortModel.Id, inputPortModel.Type, inputPortModel.Number, inputPortModel.Value, inputPortModel.Description, block));
					}
				}
				result.Add(block);
			}

			// Load the links, connect to the proper ports.
			foreach (var link in linkModels)
			{
				var sourcePort = result.FirstOrDefault(b => (b.OutputPort?.Id == link.SourcePort.Id
															 && b.Id == link.SourceBlock.Id
															 && b.Number == link.SourceBlock.Number))?.OutputPort;

				// A target block with no input ports has a null InputPorts list, and this
				// expression throws for it.
				var targetPort = result.FirstOrDefault(b => b.Id == link.TargetBlock.Id && b.Number == link.TargetBlock.Number)?.InputPorts.FirstOrDefault(ip => ip.Id == link.TargetPort.Id);

				// Links whose ports cannot be resolved are skipped, so the ports stay unconnected
				// and PreCompile reports those blocks.
				if (sourcePort != null && targetPort != null)
				{
					sourcePort.ConnectedPorts.Add(targetPort);
					targetPort.ConnectedPorts.Add(sourcePort);
				}
			}

			return result;
		}

		private List<CompiledConnector> ReassignConnectionParameters(List<CompiledConnector> compiledConnectors)
		{
			// Map the compiled connections to the available connection parameter ids.
			foreach (var compiledConnection in compiledConnectors)
			{
				// Connection numbers start at 1 and map to the index one below them. A number
				// greater than the id count means the program does not fit.
				if (compiledConnection.ConnectionNumber > connectionParameterIds.Count)
				{
					// Not enough room for the connections...
					return null;
				}
				else
				{
					compiledConnection.ParameterId = connectionParameterIds[compiledConnection.ConnectionNumber - 1];
				}
			}

			return compiledConnectors;
		}

		private void PrintCompiledConnections(List<CompiledConnector> compiledConnectors, int number = 1)
		{
			var compiledConnectionsPath = Path.Combine(Directories.GetAppDirectoryPath(), string.Format("CompiledConnections{0}.csv", number));

			// Create the CSV file to which grid data will be exported.
			var strBuilder = new StringBuilder();

			var parameterCounter = 1;

			foreach (var connection in compiledConnectors)
			{
				// The row is escaped the way CSV requires: quotes are doubled, and the value is
				// wrapped in quotes because it always contains commas.
				var csvValue = "new UploadedConnector(\"" + connection.ParameterId + "\", " + parameterCounter + ", " + connection.RegisterValue + "),";

				if (csvValue.Contains("\""))
				{
					csvValue = csvValue.Replace("\"", "\"\"");
				}
				if (csvValue.Contains(","))
				{
					csvValue = string.Format("\"{0}\"", csvValue);
				}
				if (csvValue.Contains(Environment.NewLine))
				{
					csvValue = string.Format("\"{0}\"", csvValue);
				}

				// To poentially make this easier to manage show Connection number, Parameter Id and Regsiter Value.
				strBuilder.Append(string.Format("{0},Connection {1},{2},{3}h,{4},{5},{6},{7},{8}{9}",
												csvValue,
												connection.ConnectionNumber,
												connection.ParameterId,
												connection.RegisterValue.ToString("X"),
												connection.RegisterValue,
												connection.RegisterDescription,
												connection.BlockId,
												connection.BlockNumber,
												connection.PortId,
												Environment.NewLine));

				parameterCounter++;
			}

			try
			{
				File.WriteAllText(compiledConnectionsPath, strBuilder.ToString());
			}
			catch (Exception ex)
			{
				EventLog.LogError("Failed to write compiled connections to debug file. Exception: {0}", ex);
			}
		}
	}
}
