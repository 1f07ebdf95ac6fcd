using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using DriveWorksEZ.Utilities;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;
using Telerik.Windows.Diagrams.Core;

namespace DriveWorksEZ.Models
{
    /// <summary>
    /// A page's blocks, comments and links, which its diagram shows. Blocks added get a number unique on the page; a
    /// diagram saves and loads the blocks by their template's id, number and comment, and the links by their ports.
    /// </summary>
    public class BlocksGraphSource : ObservableGraphSourceBase<NodeViewModelBase, BlockLinkModel>
    {
        /// <summary>
        /// The key under which a block shape's saved values hold its template block's ID.
        /// </summary>
        internal const string BlockIdKey = "BlockId";
        private const string NumberKey = "Number";
        private const string UserCommentKey = "UserComment";
        private const string CommentKey = "Comment";
        private const string SourcePortKey = "SourcePortId";
        private const string TargetPortKey = "TargetPortId";

        public BlocksGraphSource(IPageOwner owner)
        {
            Owner = owner;
        }

        public IPageOwner Owner { get; }

        /// <summary>
        /// True while the page's diagram loads saved items; the loader adds them itself afterwards, so nodes and
        /// links added meanwhile are ignored.
        /// </summary>
        public bool IsDeserializing { get; set; }

        /// <summary>
        /// True while added blocks keep their number where it is free on the page; otherwise every added block is
        /// numbered anew.
        /// </summary>
        public bool UseExistingBlockNumbers { get; set; }

        /// <summary>
        /// A new block of the template at the position, not yet added.
        /// </summary>
        public BlockModel CreateBlockFromTemplate(TemplateBlock templateBlock, Point position)
        {
            return new BlockModel(templateBlock) { Position = position };
        }

        /// <summary>
        /// Adds the node; a block gets the lowest number free on the page unless it keeps its own.
        /// </summary>
        public override void AddNode(NodeViewModelBase node)
        {
            if (IsDeserializing)
            {
                return;
            }

            if (node is BlockModel block)
            {
                var used = new HashSet<int>(InternalItems.OfType<BlockModel>().Select(b => b.Number));
                if (!UseExistingBlockNumbers || block.Number <= 0 || used.Contains(block.Number))
                {
                    block.Number = ListManager.GetNextNumber(used);
                }
            }

            base.AddNode(node);
        }

        public override void AddLink(BlockLinkModel link)
        {
            if (!IsDeserializing)
            {
                base.AddLink(link);
            }
        }

        /// <summary>
        /// Adds nodes and links back (an undo of their removal), the blocks keeping their numbers where free.
        /// </summary>
        public void Restore(IEnumerable<NodeViewModelBase> nodes, IEnumerable<BlockLinkModel> links)
        {
            var useExisting = UseExistingBlockNumbers;
            UseExistingBlockNumbers = true;
            foreach (var node in nodes)
            {
                AddNode(node);
            }
            UseExistingBlockNumbers = useExisting;

            foreach (var link in links)
            {
                AddLink(link);
            }
        }

        /// <summary>
        /// True when a block of the template is on any page of the project.
        /// </summary>
        public bool IsTemplateInUse(TemplateBlock templateBlock)
        {
            return Owner.Pages.Any(p => p.GraphSource != null && p.GraphSource.InternalItems.OfType<BlockModel>().Any(b => b.TemplateBlock == templateBlock));
        }

        public override void SerializeNode(NodeViewModelBase node, SerializationInfo info)
        {
            if (node is BlockModel block)
            {
                info[BlockIdKey] = block.TemplateBlock.BlockId;
                info[NumberKey] = block.Number;
                info[UserCommentKey] = block.UserComment;
            }
            else if (node is CommentModel comment)
            {
                info[CommentKey] = comment.Content;
            }
        }

        /// <summary>
        /// A block of the saved template id (null when the drive model has no such template), or a comment.
        /// </summary>
        public override NodeViewModelBase DeserializeNode(SerializationInfo info)
        {
            if (info[BlockIdKey] == null)
            {
                return new CommentModel { Content = Convert.ToString(info[CommentKey], CultureInfo.InvariantCulture) };
            }

            var templateBlock = FindTemplateBlock(ToInt(info[BlockIdKey]));
            if (templateBlock == null)
            {
                return null;
            }

            var block = new BlockModel(templateBlock) { Number = ToInt(info[NumberKey]) };
            var userComment = Convert.ToString(info[UserCommentKey], CultureInfo.InvariantCulture);
            if (!string.IsNullOrEmpty(userComment))
            {
                block.UserComment = userComment;
            }
            return block;
        }

        public override void SerializeLink(BlockLinkModel link, SerializationInfo info)
        {
            info[SourcePortKey] = link.SourcePort?.Id;
            info[TargetPortKey] = link.TargetPort?.Id;
        }

        /// <summary>
        /// The link between the loaded connection's blocks, at the saved ports; null when an end is no block.
        /// </summary>
        public override BlockLinkModel DeserializeLink(IConnection connection, SerializationInfo info)
        {
            var source = connection.Source?.Content as BlockModel;
            var target = connection.Target?.Content as BlockModel;
            return source == null || target == null ? null : new BlockLinkModel(source, target, ToInt(info[SourcePortKey]), ToInt(info[TargetPortKey]));
        }

        private static int ToInt(object value)
        {
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The template block with the id: one of the palette's, or a subroutine page's output block.
        /// </summary>
        private TemplateBlock FindTemplateBlock(int blockId)
        {
            return Owner.TemplateBlocks.FirstOrDefault(t => t.BlockId == blockId)
                ?? Owner.Pages.OfType<SubroutinePage>().Select(p => p.OutputBlock).FirstOrDefault(b => b?.BlockId == blockId);
        }
    }
}
