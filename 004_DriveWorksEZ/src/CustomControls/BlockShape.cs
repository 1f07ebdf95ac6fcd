using System.Globalization;
using DriveWorksEZ.Models;
using Telerik.Windows.Controls;

namespace DriveWorksEZ.CustomControls
{
    /// <summary>
    /// The diagram's shape showing a block (its Content); it has a connector for each of the block's ports.
    /// </summary>
    public class BlockShape : RadDiagramShape
    {
        /// <summary>
        /// Gives the shape a connector per port of its new block, named after the port's id.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            Connectors.Clear();
            if (newContent is BlockModel block && block.Ports != null)
            {
                foreach (var port in block.Ports)
                {
                    Connectors.Add(new BlockConnector { Name = "Port" + port.Id.ToString(CultureInfo.InvariantCulture), PortId = port.Id });
                }
            }
        }
    }
}
