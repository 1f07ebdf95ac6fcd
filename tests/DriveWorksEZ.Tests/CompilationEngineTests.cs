using Compilation.Engine;
using DriveWorksEZ.Base;
using DriveWorksEZ.Base.Data;
using DriveWorksEZ.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Xunit;

namespace DriveWorksEZ.Tests
{
	public class CompilationEngineTests
	{
		/// <summary>
		/// Template arguments are id, display name, use-once flag and ports; a port's last value is
		/// the register value its connector holds after compiling.
		/// </summary>
		private static readonly TestBlock In1 = Template(1, "IN1", true, Out(11, 0x101));
		private static readonly TestBlock In2 = Template(2, "IN2", false, Out(21, 0x102));
		private static readonly TestBlock And = Template(3, "AND", false, In(31, 1, 0x201), In(32, 2, 0x202), Out(33, 0x301));
		private static readonly TestBlock Out1 = Template(4, "OUT", true, In(41, 1, 0x401));
		private static readonly TestBlock Out2 = Template(5, "OUT2", false, In(51, 1, 0x402));
		private static readonly TestBlock Not = Template(6, "NOT", false, In(61, 1, 0x203), Out(62, 0x302));
		private static readonly TestBlock Out3 = Template(7, "OUT3", false, In(71, 1, 0x403), In(72, 2, 0x404));

		// Subroutine 1: its block on a page reads the register, its routine output writes it.
		private static readonly TestBlock Sub = Template(-1, "SUB1", false, Out(-12, 0x502));
		private static readonly TestBlock SubOut = Template(-1, "SUB1 output", false, In(-11, 1, 0x501));

		/// <summary>
		/// The subroutine register's write value 0x501 and read value 0x502 equal the port values
		/// of SUB1 output and SUB1. The temporary register uses 0x601 and 0x602, which no port
		/// holds.
		/// </summary>
		private static readonly ISpecialConnection[] Registers =
		{
			new TestRegister(SpecialConnectionType.Subroutine, "1", 0x501, 0x502),
			new TestRegister(SpecialConnectionType.TemporaryRegister, "1", 0x601, 0x602),
		};

		/// <summary>
		/// Every output port here is number 1, so each template has at most one output.
		/// </summary>
		private static TestPort Out(int id, int value) => new TestPort(id, PortType.DigitalOutput, 1, value);

		private static TestPort In(int id, int number, int value) => new TestPort(id, PortType.DigitalInput, number, value);

		private static TestBlock Template(int id, string name, bool useOnce, params TestPort[] ports) => new TestBlock(id, 0, name, useOnce, ports);

		/// <summary>
		/// The with-copy leaves the shared template unchanged and gives the placed block its page
		/// number.
		/// </summary>
		private static TestBlock Place(TestBlock template, int number) => template with { Number = number };

		/// <summary>
		/// The source must have exactly one output port, or Single throws. On the target,
		/// targetPortId 0 takes the first input port, and any other value takes the input port with
		/// that id.
		/// </summary>
		private static TestLink Link(IBlock source, IBlock target, int targetPortId = 0)
		{
			return new TestLink(source, source.Ports.Single(p => p.Type.IsOutputPort()), target, target.Ports.First(p => p.Type.IsInputPort() && (targetPortId == 0 || p.Id == targetPortId)));
		}

		/// <summary>
		/// Parameter names run P1..Pn, so the default of 20 gives P1..P20 and a count of 7 is too
		/// few for the eight connectors of TwoPages.
		/// </summary>
		private static CompilationEngine NewEngine(int parameterCount = 20)
		{
			var engine = new CompilationEngine();
			engine.Initialize(new IBlock[] { In1, In2, And, Out1, Out2, Not, Out3 }, Registers, Enumerable.Range(1, parameterCount).Select(i => "P" + i));
			return engine;
		}

		/// <summary>
		/// Page 1: IN1 to OUT. Page 2: IN2 to both inputs of AND, AND to OUT2.
		/// </summary>
		private static List<BlockGroup> TwoPages()
		{
			var in1 = Place(In1, 1);
			var out1 = Place(Out1, 2);
			var in2 = Place(In2, 1);
			var and = Place(And, 2);
			var out2 = Place(Out2, 3);
			return new List<BlockGroup>
			{
				new BlockGroup(1, false, new IBlock[] { in1, out1 }, new[] { Link(in1, out1) }),
				new BlockGroup(2, false, new IBlock[] { in2, and, out2 }, new[] { Link(in2, and, 31), Link(in2, and, 32), Link(and, out2) }),
			};
		}

		[Fact]
		public void PreCompile_EmptyProgram_ReportsNoOperationBlocks()
		{
			// A page with no blocks gives exactly one error, NoOperationBlocks.
			var errors = NewEngine().PreCompile(new List<BlockGroup> { new BlockGroup(1, false, new IBlock[0], new IBlockLink[0]) });

			Assert.Equal(CompilationErrorType.NoOperationBlocks, Assert.Single(errors).ErrorMessageType);
		}

		[Fact]
		public void PreCompile_ReportsUseOnceBlockTwiceAndUnconnectedBlock()
		{
			var in1 = Place(In1, 1);
			var out1 = Place(Out1, 2);
			var secondIn1 = Place(In1, 3);
			var and = Place(And, 4);
			var out2 = Place(Out2, 5);
			// IN1 is use-once yet placed twice, and AND's input 32 has no link.
			var page = new BlockGroup(7, false, new IBlock[] { in1, out1, secondIn1, and, out2 }, new[] { Link(in1, out1), Link(secondIn1, and, 31), Link(and, out2) });

			var errors = NewEngine().PreCompile(new List<BlockGroup> { page }).Select(e => (e.ErrorMessageType, e.PageNumber, e.BlockNumber, e.ErrorData));

			// Errors come in this order and carry the page number, the block number and the
			// block's display name. The duplicate is reported on the second placement (block 3),
			// and AND is reported even though one of its inputs is linked.
			Assert.Equal(new[] { (CompilationErrorType.DuplicateDeck4Block, 7, 3, "IN1"), (CompilationErrorType.UnconnectedOperationBlock, 7, 4, "AND") }, errors);
		}

		[Fact]
		public void CompileConnections_TwoPages_NumbersConnectorPairsAcrossPages()
		{
			// TwoPages gives four links, so four connections are compiled.
			var result = NewEngine().CompileConnections(TwoPages(), 10, 4, 0);

			// Each link gives a source and a target connector, numbered across pages: IN1→OUT
			// (0x101, 0x401), IN2→AND 31 (0x102, 0x201), IN2→AND 32 (0x102, 0x202), AND→OUT2
			// (0x301, 0x402). Connector i goes to parameter "P" + i.
			var values = new[] { 0x101, 0x401, 0x102, 0x201, 0x102, 0x202, 0x301, 0x402 };
			Assert.True(result.Successful);
			Assert.Equal(values.Select((v, i) => (i + 1, "P" + (i + 1), v)), result.CompiledConnectors.Select(c => (c.ConnectionNumber, c.ParameterId, c.RegisterValue)));
			Assert.Equal(4, result.CompiledConnections.Count);
			// The checksum is the MD5 of the bytes of the connection count 4 followed by the eight
			// connector values, each as a four-byte int from BitConverter.
			Assert.Equal(MD5.HashData(new[] { 4 }.Concat(values).SelectMany(BitConverter.GetBytes).ToArray()), result.CheckSum);
			// Eight connectors use P1..P8, so P9 is the next free parameter.
			Assert.Equal("P9", result.NextAvailableRegister);
		}

		[Fact]
		public void CompileConnections_SourceFeedsBothInputsOfOneBlock_GivesEachLinkItsOwnConnection()
		{
			var in2 = Place(In2, 1);
			var and = Place(And, 2);
			var out2 = Place(Out2, 3);
			var links = new[] { Link(in2, and, 31), Link(in2, and, 32), Link(and, out2) };
			var result = NewEngine().CompileConnections(new List<BlockGroup> { new BlockGroup(1, false, new IBlock[] { in2, and, out2 }, links) }, 10, 4, 0);

			Assert.True(result.Successful);
			// The result is also handed to a drive state engine's SaveCompilationData with no
			// parameters, and this must not throw.
			new DriveState.Engine.DriveStateEngine().SaveCompilationData(result, new IParameter[0]);
			// Each link must appear in exactly one compiled connection, although both links share
			// a source block and port.
			Assert.All(links, l => Assert.Single(result.CompiledConnections, c => c.Link == l));
			Assert.All(result.CompiledConnections, c => Assert.Equal((c.Link.SourcePort.Id, c.Link.TargetPort.Id), (c.SourceConnector.PortId, c.TargetConnector.PortId)));
		}

		[Fact]
		public void CompileConnections_CompilerModeOne_CompilesOutputFedByOperationBlockThatFeedsAnotherOne()
		{
			// NOT feeds OUT3 directly and feeds AND as well, so OUT3's chain is built after the others.
			var in2 = Place(In2, 1);
			var not = Place(Not, 2);
			var and = Place(And, 3);
			var out3 = Place(Out3, 4);
			var page = new BlockGroup(2, false, new IBlock[] { in2, not, and, out3 },
				new[] { Link(in2, not), Link(not, and, 31), Link(in2, and, 32), Link(not, out3, 71), Link(and, out3, 72) });

			// The last argument 1 selects compiler mode 1.
			var alone = NewEngine().CompileConnections(new List<BlockGroup> { page }, 10, 4, 1);
			var withOtherPage = NewEngine().CompileConnections(new List<BlockGroup> { TwoPages()[0], page }, 10, 4, 1);

			// The five links give five connections, and their ten connectors use P1..P10, so P11
			// is next.
			Assert.Equal(5, alone.CompiledConnections.Count);
			Assert.Equal("P11", alone.NextAvailableRegister);
			// Adding page 1 of TwoPages adds its single IN1→OUT link, for six connections.
			Assert.Equal(6, withOtherPage.CompiledConnections.Count);
		}

		[Fact]
		public void CompileConnections_ProgramTooBig_ReportsRoomOrParameters()
		{
			// Room 3 is fewer than the four connections of TwoPages, so the result is
			// NotEnoughRoom. With only seven parameter names, the eight connectors do not fit, so
			// the result is NotEnoughParameters.
			Assert.Equal(CompilationErrorType.NotEnoughRoom, NewEngine().CompileConnections(TwoPages(), 3, 4, 0).CompilationErrorType);
			Assert.Equal(CompilationErrorType.NotEnoughParameters, NewEngine(7).CompileConnections(TwoPages(), 10, 4, 0).CompilationErrorType);
		}

		[Fact]
		public void Decompile_CompiledProgramWithSubroutineAndTemporaryRegister_GivesDiagramBack()
		{
			// IN1 feeds the same input of two AND blocks, so the first one's input goes through a temporary register.
			// OUT2, fed first, is numbered after the operation blocks.
			var in1 = Place(In1, 1);
			var andA = Place(And, 2);
			var sub = Place(Sub, 3);
			var andB = Place(And, 4);
			var out2 = Place(Out2, 5);
			var out1 = Place(Out1, 6);
			var page = new BlockGroup(1, false, new IBlock[] { in1, andA, sub, andB, out2, out1 },
				new[] { Link(in1, out2), Link(in1, andA, 31), Link(in1, andB, 31), Link(sub, andA, 32), Link(andA, andB, 32), Link(andB, out1) });
			// The subroutine page links IN2 to SUB1's output, which writes the subroutine register
			// that SUB1 on the first page reads.
			var subIn = Place(In2, 1);
			var subOut = Place(SubOut, 2);
			var subroutinePage = new BlockGroup(2, true, new IBlock[] { subIn, subOut }, new[] { Link(subIn, subOut) });
			var engine = NewEngine();
			var compiled = engine.CompileConnections(new List<BlockGroup> { page, subroutinePage }, 20, 4, 0);
			// The compile needs exactly one temporary register connection.
			Assert.Single(compiled.TempRegisterConnections);
			double progress = 0;
			// Progress reports are summed, and they must add up to 100.
			engine.UploadProgressChanged += (s, p) => progress += p;

			// The compiled connectors are turned into uploaded connectors, just as if they had
			// been read back from the drive.
			var program = engine.Decompile(compiled.CompiledConnectors.Select(c => new UploadedConnector(c.ParameterId, c.ConnectionNumber, c.RegisterValue)).ToList(),
				new List<SubroutinePortInfo> { new SubroutinePortInfo { Id = -1, Number = 1 } });

			Assert.Empty(program.Errors);
			Assert.Equal(new[] { true, false }, program.Groups.Select(g => g.IsSubroutineGroup));
			Assert.Equal(Describe(subroutinePage), Describe(program.Groups[0]));
			Assert.Equal(Describe(page), Describe(program.Groups[1]));
			Assert.Equal(100, progress, 6);
		}

		private static string Describe(BlockGroup group)
		{
			// Blocks with an id of 0 or less, the subroutine templates, have their port ids
			// counted as 0 on both sides of the comparison.
			return Describe(group.Blocks.Select(b => (b.Id, b.Number)),
				group.Links.Select(l => (l.SourceBlock.Number, l.SourceBlock.Id <= 0 ? 0 : l.SourcePort.Id, l.TargetBlock.Number, l.TargetBlock.Id <= 0 ? 0 : l.TargetPort.Id)));
		}

		private static string Describe(UploadedGroup group)
		{
			return Describe(group.Blocks.Select(b => (b.Id, b.Number)), group.Links.Select(l => (l.SourceBlockNumber, l.SourcePortId, l.TargetBlockNumber, l.TargetPortId)));
		}

		private static string Describe(IEnumerable<(int Id, int Number)> blocks, IEnumerable<(int, int, int, int)> links)
		{
			// Sorting by block number and by the link tuple makes the text independent of list
			// order, for example "(1, 1) (6, 2) | (1, 11, 2, 41)".
			return string.Join(" ", blocks.OrderBy(b => b.Number)) + " | " + string.Join(" ", links.OrderBy(l => l));
		}
	}
}
