using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DriveWorksEZ.Base;
using DriveWorksEZ.Base.Data;
using DriveWorksEZ.Utilities;

namespace DriveWorksEZ.Models
{
    /// <summary>
    /// A subroutine's page. Its output block ends the subroutine; its subroutine block, placed on other pages, gives the
    /// subroutine's value there. Both carry the values of the subroutine's register.
    /// </summary>
    public class SubroutinePage : PageBase
    {
        /// <summary>
        /// An output block's id is its subroutine port's id less this, so it differs from every template block's id.
        /// </summary>
        public const int OutputBlockIdOffset = 1000;

        private PortType _OutputType = PortType.DigitalOutput;

        public SubroutinePage(BlocksGraphSource graphSource, int subroutineNumber, int id, string name) : base(graphSource, subroutineNumber, id, name)
        {
            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Name) && SubroutineBlock != null)
                {
                    SubroutineBlock.DisplayName = Name;
                    SubroutineBlock.GraphicTextLine1 = Name;
                }
            };
        }

        /// <summary>
        /// Raised with the subroutine block's output port after the subroutine's output type changed.
        /// </summary>
        public event EventHandler<IPort> OutputTypeChanged;

        /// <summary>
        /// The id of the subroutine port the page uses.
        /// </summary>
        public int SubroutineId { get; set; }

        /// <summary>
        /// The number of the subroutine port the page uses.
        /// </summary>
        public int PortID => Number;

        /// <summary>
        /// The block that ends the subroutine on this page.
        /// </summary>
        public SubroutineTemplateBlock OutputBlock { get; private set; }

        /// <summary>
        /// The block that gives the subroutine's value on other pages.
        /// </summary>
        public SubroutineTemplateBlock SubroutineBlock { get; private set; }

        /// <summary>
        /// The kind of value the subroutine gives: DigitalOutput or AnalogOutput. A change retypes the ports of both
        /// blocks.
        /// </summary>
        public PortType OutputType
        {
            get { return _OutputType; }
            set
            {
                if (SetProperty(ref _OutputType, value))
                {
                    var outputPort = (DatabasePort)SubroutineBlock?.Ports.First();
                    if (outputPort != null)
                    {
                        outputPort.Type = value;
                    }
                    if (OutputBlock != null)
                    {
                        ((DatabasePort)OutputBlock.Ports.First()).Type = InputType;
                    }
                    if (outputPort != null)
                    {
                        OutputTypeChanged?.Invoke(this, outputPort);
                    }
                }
            }
        }

        private PortType InputType => OutputType == PortType.AnalogOutput ? PortType.AnalogInput : PortType.DigitalInput;

        /// <summary>
        /// Makes the page's output block: one input port writing the subroutine's register. It belongs to this page
        /// alone, so it is given no palette tab.
        /// </summary>
        public SubroutineTemplateBlock CreateOutputBlock(SubroutinePortInfo subroutinePort, IBlockTab subroutineTab)
        {
            SubroutineId = subroutinePort.Id;
            var register = GetRegister(subroutinePort);
            OutputBlock = new SubroutineTemplateBlock(new List<IPort> { NewPort(InputType, register?.WriteValue ?? 0) })
            {
                BlockId = subroutinePort.Id - OutputBlockIdOffset,
                DisplayName = CultureManager.GetLocalizedString("Subroutine_OutputBlockTitle"),
                Description = CultureManager.GetLocalizedString("Subroutine_OutputBlockDescription"),
                GraphicTextLine1 = Name,
                UseOnce = true
            };
            return OutputBlock;
        }

        /// <summary>
        /// Makes the subroutine block for the palette's subroutine tab: one output port reading the subroutine's register.
        /// </summary>
        public SubroutineTemplateBlock CreateTemplateBlock(SubroutinePortInfo subroutinePort, IBlockTab subroutineTab)
        {
            var register = GetRegister(subroutinePort);
            SubroutineBlock = new SubroutineTemplateBlock(new List<IPort> { NewPort(OutputType, register?.ReadValue ?? 0) })
            {
                BlockId = subroutinePort.Id,
                BlockTabId = subroutineTab?.Id ?? 0,
                BlockOrder = subroutinePort.Number,
                DisplayName = Name,
                Description = Name,
                GraphicTextLine1 = Name
            };
            return SubroutineBlock;
        }

        private static DatabasePort NewPort(PortType type, int value)
        {
            return new DatabasePort { Id = 1, Number = 1, Type = type, Value = value };
        }

        /// <summary>
        /// The drive model's register of the subroutine: the subroutine special connection whose id is the port's number.
        /// </summary>
        private static ISpecialConnection GetRegister(SubroutinePortInfo subroutinePort)
        {
            return ModelEngines.DatabaseEngine?.GetSpecialConnections().FirstOrDefault(c =>
                c.Type == SpecialConnectionType.Subroutine && c.Id == subroutinePort.Number.ToString(CultureInfo.InvariantCulture));
        }
    }
}
