using System.Collections.Generic;
using DriveWorksEZ.Models;
using Telerik.Windows.Diagrams.Core;

namespace DriveWorksEZ.CustomControls
{
    /// <summary>
    /// The undoable adding of a block of a template to a page.
    /// </summary>
    public class StackBlockCommand : ICommand
    {
        private readonly BlocksGraphSource graphSource;

        public StackBlockCommand(BlocksGraphSource graphSource, TemplateBlock targetBlock, BlockModel block)
        {
            this.graphSource = graphSource;
            TargetBlock = targetBlock;
            Block = block;
        }

        public string Name => "AddBlock";

        public TemplateBlock TargetBlock { get; }

        public BlockModel Block { get; }

        /// <summary>
        /// Adds the block; done again after an undo, it keeps its number where free.
        /// </summary>
        public void Execute()
        {
            graphSource.Restore(new[] { Block }, new List<BlockLinkModel>());
        }

        public void Undo()
        {
            graphSource.RemoveItem(Block);
        }
    }
}
