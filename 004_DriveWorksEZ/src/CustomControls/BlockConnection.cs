using Telerik.Windows.Controls;

namespace DriveWorksEZ.CustomControls
{
    /// <summary>
    /// The diagram's connection showing a block link (its DataContext).
    /// </summary>
    public class BlockConnection : RadDiagramConnection
    {
    }
}
