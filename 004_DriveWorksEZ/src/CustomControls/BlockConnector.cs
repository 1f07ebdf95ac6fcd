using System.Linq;
using DriveWorksEZ.Base;
using DriveWorksEZ.Models;
using Telerik.Windows.Controls;

namespace DriveWorksEZ.CustomControls
{
    /// <summary>
    /// The point of a block shape where a connection meets one of the block's ports.
    /// </summary>
    public class BlockConnector : RadDiagramConnector
    {
        public int PortId { get; set; }

        /// <summary>
        /// The port of the shape's block with the connector's port id.
        /// </summary>
        public IPort Port => (Shape?.Content as BlockModel)?.Ports.FirstOrDefault(p => p.Id == PortId);
    }
}
