/*
 * Wraps adding one link to a page's graph source as an undoable command; BlockDiagram's Connect
 * runs it through the undo service once its port checks pass.
 */
using DriveWorksEZ.Models;
using Telerik.Windows.Diagrams.Core;

namespace DriveWorksEZ.CustomControls
{
    /// <summary>
    /// The undoable adding of a link between two blocks of a page.
    /// </summary>
    public class StackConnectionCommand : ICommand
    {
        private readonly BlocksGraphSource graphSource;

        public StackConnectionCommand(BlocksGraphSource graphSource, BlockLinkModel targetLink)
        {
            this.graphSource = graphSource;
            TargetLink = targetLink;
        }

        public string Name => "Connect";

        public BlockLinkModel TargetLink { get; }

        public void Execute()
        {
            graphSource.AddLink(TargetLink);
        }

        public void Undo()
        {
            // Takes out the same link object that Execute added, so a redo adds that object back.
            graphSource.RemoveLink(TargetLink);
        }
    }
}
