using DriveWorksEZ.Base;
using DriveWorksEZ.Base.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Compilation.Engine
{
	/// <summary>
	/// Rebuilds pages from the connectors read off a drive: the inverse of CompilationEngine.CompileConnections.
	/// </summary>
	/// <remarks>
	/// Connectors pair up in connection-number order: the value of a source output port, then that of the input port
	/// it feeds. A subroutine page ends with the pair whose target carries its register's write value; a subroutine
	/// block on a page is a source carrying the register's read value. A subroutine register belongs to the available
	/// subroutine whose number is the register's id. A temporary register write keeps its source until the read feeds
	/// a port. Block instances are numbered in order of appearance, output blocks last.
	/// </remarks>
	public class DecompilationEngine
	{
		private readonly ReferenceBlocks referenceBlocks;

		private readonly List<SubroutinePortInfo> availableSubroutines;

		private readonly List<ISpecialConnection> subroutineRegisters;

		private readonly List<ISpecialConnection> temporaryRegisters;

		private List<UploadedConnector> connectors;

		// The page being rebuilt: its blocks, those still waiting for inputs or for their output to be read, its links
		// by sub-group, and the sources held in temporary registers.
		private readonly List<Instance> instances = new List<Instance>();

		private readonly List<Instance> openInstances = new List<Instance>();

		private readonly List<List<(End Source, End Target)>> subGroups = new List<List<(End Source, End Target)>> { new List<(End Source, End Target)>() };

		private readonly Dictionary<ISpecialConnection, End> heldSources = new Dictionary<ISpecialConnection, End>();

		public DecompilationEngine(ReferenceBlocks referenceBlocks, List<SubroutinePortInfo> availableSubroutines, List<ISpecialConnection> subroutineRegisters, List<ISpecialConnection> temporaryRegisters)
		{
			this.referenceBlocks = referenceBlocks;
			this.availableSubroutines = availableSubroutines;
			this.subroutineRegisters = subroutineRegisters;
			this.temporaryRegisters = temporaryRegisters;
		}

		/// <summary>
		/// Raised once per connector pair; the values add up to 100.
		/// </summary>
		public event EventHandler<double> ProgressChanged;

		public void SetupConnections(List<UploadedConnector> connectors)
		{
			this.connectors = connectors.OrderBy(c => c.ConnectionNumber).ToList();
		}

		public UploadedProgram Decompile()
		{
			var program = new UploadedProgram();
			var subroutineGroups = new List<(int Number, UploadedGroup Group)>();
			var pairCount = connectors.Count / 2;
			if (connectors.Count % 2 != 0)
				program.Errors.Add(string.Format("Connector {0} has no partner.", connectors.Last().ConnectionNumber));

			Instance lastSource = null;
			var runStart = 0;
			for (var pair = 0; pair < pairCount; pair++)
			{
				ProgressChanged?.Invoke(this, 100.0 / pairCount);
				var source = connectors[2 * pair];
				var target = connectors[2 * pair + 1];

				End from = default;
				var readRegister = temporaryRegisters.FirstOrDefault(t => t.ReadValue == source.RegisterValue);
				if (readRegister != null)
					heldSources.Remove(readRegister, out from);
				else
					from = GetSource(source.RegisterValue, lastSource);

				// A run is the pairs one block's output feeds one after another; a temporary register read is a run of its own.
				if (readRegister != null || from.Block != lastSource)
					runStart = pair;
				lastSource = readRegister == null ? from.Block : null;

				End to = default;
				var writeRegister = temporaryRegisters.FirstOrDefault(t => t.WriteValue == target.RegisterValue);
				if (from.Block != null && writeRegister != null)
					heldSources[writeRegister] = from;
				else if (from.Block != null)
					to = GetTarget(target.RegisterValue, pair, runStart);

				if (to.Block != null)
				{
					subGroups.Last().Add((from, to));
				}
				else if (from.Block == null || writeRegister == null)
				{
					program.Errors.Add(string.Format("Connectors {0} and {1} (values {2} and {3}) cannot be placed.", source.ConnectionNumber, target.ConnectionNumber, source.RegisterValue, target.RegisterValue));
					lastSource = null;
				}

				// The routine output of a subroutine ends the subroutine's page.
				if (to.Block != null && to.Block.Reference == null)
				{
					subroutineGroups.Add((availableSubroutines.First(s => s.Id == to.Block.Id).Number, EndGroup(true, program.Errors)));
					lastSource = null;
				}
				else if (!openInstances.Any() && !heldSources.Any() && subGroups.Last().Any())
				{
					subGroups.Add(new List<(End Source, End Target)>());
				}
			}

			foreach (var register in heldSources.Keys)
				program.Errors.Add(string.Format("Temporary register {0} is written but never read.", register.Id));

			program.Groups.AddRange(subroutineGroups.OrderBy(g => g.Number).Select(g => g.Group));
			if (instances.Any())
				program.Groups.Add(EndGroup(false, program.Errors));

			return program;
		}

		/// <summary>
		/// The block whose output carries the value. A block without inputs appears once per page. An operation block
		/// is read once its inputs are all written: among those, the one completed by the latest run, and of the blocks
		/// one run completed, the one it fed first. With none complete, the last source's run goes on.
		/// </summary>
		private End GetSource(int value, Instance lastSource)
		{
			var subroutine = GetSubroutine(subroutineRegisters.FirstOrDefault(r => r.ReadValue == value));
			if (subroutine != null)
				return new End(GetInputBlock(subroutine.Id, null), 0);

			var port = referenceBlocks.GetPortByValue(value, true);
			var reference = port?.AssociatedBlock;
			if (reference == null)
				return default;

			if (reference.InputPorts == null)
				return new End(GetInputBlock(reference.Id, reference), port.Id);

			var block = openInstances.Where(b => b.Id == reference.Id && b.FilledPorts.Count == b.InputCount)
				.OrderByDescending(b => b.CompletedRun)
				.ThenBy(b => b.CompletedPair)
				.FirstOrDefault() ?? (lastSource?.Id == reference.Id ? lastSource : null);
			openInstances.Remove(block);
			return new End(block, port.Id);
		}

		/// <summary>
		/// The block whose input carries the value: the latest written block of that kind still missing the port, or a
		/// new one.
		/// </summary>
		private End GetTarget(int value, int pair, int runStart)
		{
			Block reference = null;
			int id;
			var portId = 0;
			var subroutine = GetSubroutine(subroutineRegisters.FirstOrDefault(r => r.WriteValue == value));
			if (subroutine != null)
			{
				id = subroutine.Id;
			}
			else
			{
				var port = referenceBlocks.GetPortByValue(value, false);
				if (port == null)
					return default;
				reference = port.AssociatedBlock;
				id = reference.Id;
				portId = port.Id;
			}

			var block = openInstances.Where(b => b.Id == id && !b.FilledPorts.Contains(portId)).OrderByDescending(b => b.LastUse).FirstOrDefault();
			if (block == null)
			{
				// A routine output has one input and no output.
				block = new Instance(id, reference, reference?.InputPorts.Count ?? 1, reference?.OutputPort == null);
				instances.Add(block);
				openInstances.Add(block);
			}

			block.FilledPorts.Add(portId);
			block.LastUse = pair;
			if (block.FilledPorts.Count == block.InputCount)
			{
				block.CompletedRun = runStart;
				block.CompletedPair = pair;
				if (block.IsOutput)
					openInstances.Remove(block);
			}

			return new End(block, portId);
		}

		private Instance GetInputBlock(int id, Block reference)
		{
			var block = instances.FirstOrDefault(b => b.Id == id && b.InputCount == 0);
			if (block == null)
			{
				block = new Instance(id, reference, 0, false);
				instances.Add(block);
			}
			return block;
		}

		private SubroutinePortInfo GetSubroutine(ISpecialConnection register)
		{
			return register == null ? null : availableSubroutines.FirstOrDefault(s => s.Number.ToString() == register.Id);
		}

		/// <summary>
		/// Numbers the page's blocks, output blocks last, and turns it into a group.
		/// </summary>
		private UploadedGroup EndGroup(bool isSubroutineGroup, List<string> errors)
		{
			foreach (var block in openInstances)
				errors.Add(string.Format("Block {0} is not fully connected.", block.Reference?.DisplayName ?? block.Id.ToString()));

			var number = 1;
			foreach (var block in instances.OrderBy(b => b.IsOutput))
				block.Number = number++;

			var group = new UploadedGroup { IsSubroutineGroup = isSubroutineGroup };
			group.Blocks.AddRange(instances.OrderBy(b => b.Number).Select(b => new UploadedBlock(b.Id, b.Number)));
			foreach (var links in subGroups.Where(s => s.Any()))
			{
				var subGroup = new UploadedSubGroup();
				subGroup.Links.AddRange(links.Select(l => new UploadedLink(l.Source.Block.Number, l.Source.PortId, l.Target.Block.Number, l.Target.PortId)));
				group.UploadedSubGroups.Add(subGroup);
			}

			instances.Clear();
			openInstances.Clear();
			subGroups.Clear();
			subGroups.Add(new List<(End Source, End Target)>());
			return group;
		}

		/// <summary>
		/// One end of a link: a block instance and its port id (0 for a subroutine's port).
		/// </summary>
		private readonly record struct End(Instance Block, int PortId);

		/// <summary>
		/// A block instance being rebuilt, with the input ports written so far.
		/// </summary>
		private class Instance
		{
			public Instance(int id, Block reference, int inputCount, bool isOutput)
			{
				Id = id;
				Reference = reference;
				InputCount = inputCount;
				IsOutput = isOutput;
			}

			public int Id { get; }

			/// <summary>
			/// Null for a subroutine block.
			/// </summary>
			public Block Reference { get; }

			public int InputCount { get; }

			public bool IsOutput { get; }

			public HashSet<int> FilledPorts { get; } = new HashSet<int>();

			public int Number { get; set; }

			public int LastUse { get; set; }

			public int CompletedRun { get; set; }

			public int CompletedPair { get; set; }
		}
	}
}
