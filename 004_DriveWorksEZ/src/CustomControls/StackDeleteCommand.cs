using System.Collections.Generic;
using System.Linq;
using DriveWorksEZ.Models;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;
using Telerik.Windows.Diagrams.Core;

namespace DriveWorksEZ.CustomControls
{
    /// <summary>
    /// The undoable removal of blocks, comments and links from a page; an undo brings them back with their numbers.
    /// </summary>
    public class StackDeleteCommand : ICommand
    {
        private readonly BlocksGraphSource graphSource;

        public StackDeleteCommand(BlocksGraphSource graphSource, IEnumerable<NodeViewModelBase> nodes, IEnumerable<BlockLinkModel> links)
        {
            this.graphSource = graphSource;
            Nodes = nodes.ToList();
            Links = links.ToList();
        }

        public string Name => "Delete";

        public IEnumerable<NodeViewModelBase> Nodes { get; }

        public IEnumerable<BlockLinkModel> Links { get; }

        /// <summary>
        /// Removes the links before the nodes they join.
        /// </summary>
        public void Execute()
        {
            foreach (var link in Links)
            {
                graphSource.RemoveLink(link);
            }
            foreach (var node in Nodes)
            {
                graphSource.RemoveItem(node);
            }
        }

        public void Undo()
        {
            graphSource.Restore(Nodes, Links);
        }
    }
}
