using System.Linq;
using DriveWorksEZ.Base;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;

namespace DriveWorksEZ.Models
{
    /// <summary>
    /// A connection from a block's output port to another block's input port; while monitoring it shows the value
    /// the drive reports for it.
    /// </summary>
    public class BlockLinkModel : LinkViewModelBase<BlockModel>, IBlockLink
    {
        private string _LiveData;

        public BlockLinkModel(BlockModel source, BlockModel target, int sourcePortId, int targetPortId) : base(source, target)
        {
            SourcePort = source.Ports.FirstOrDefault(p => p.Id == sourcePortId);
            TargetPort = target.Ports.FirstOrDefault(p => p.Id == targetPortId);
        }

        public IPort SourcePort { get; set; }

        public IPort TargetPort { get; set; }

        /// <summary>
        /// The monitored value of the connection, as text.
        /// </summary>
        public string LiveData
        {
            get { return _LiveData; }
            set
            {
                _LiveData = value;
                OnPropertyChanged();
            }
        }

        IBlock IBlockLink.SourceBlock => Source;

        IBlock IBlockLink.TargetBlock => Target;
    }
}
