using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using DriveWorksEZ.Base;
using DriveWorksEZ.Base.Data;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;

namespace DriveWorksEZ.Models
{
    /// <summary>
    /// A block placed on a page: an instance of a template block with its own number, comment and position. As an
    /// IBlock it gives the compilation engine the template's data and its position on the page.
    /// </summary>
    public class BlockModel : NodeViewModelBase, IBlock
    {
        private TemplateBlock _TemplateBlock;
        private IEnumerable<IPort> _Ports;
        private int _Number;
        private string _UserComment;
        private bool _UserCommentEditMode;

        public BlockModel(TemplateBlock templateBlock)
        {
            TemplateBlock = templateBlock;
        }

        /// <summary>
        /// The block's template; setting it takes the template's ports.
        /// </summary>
        public TemplateBlock TemplateBlock
        {
            get { return _TemplateBlock; }
            set
            {
                if (_TemplateBlock != null)
                {
                    _TemplateBlock.PropertyChanged -= OnTemplateBlockChanged;
                }
                _TemplateBlock = value;
                if (_TemplateBlock != null)
                {
                    _TemplateBlock.PropertyChanged += OnTemplateBlockChanged;
                }
                Ports = value?.Ports;
                OnPropertyChanged();
                OnPropertyChanged(nameof(UserComment));
            }
        }

        /// <summary>
        /// The block's number on its page, by which compiled connections name it.
        /// </summary>
        public int Number
        {
            get { return _Number; }
            set
            {
                _Number = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The block's comment; for a template with a synced comment it is the comment of the whole pair group.
        /// </summary>
        public string UserComment
        {
            get { return TemplateBlock.IsCommentSynced ? TemplateBlock.SyncedUserComment : _UserComment; }
            set
            {
                if (TemplateBlock.IsCommentSynced)
                {
                    TemplateBlock.SyncedUserComment = value;
                }
                else if (_UserComment != value)
                {
                    _UserComment = value;
                    TemplateBlock.OnCommentUpdated();
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True while the block's comment can be edited on the diagram (the block alone is selected).
        /// </summary>
        public bool UserCommentEditMode
        {
            get { return _UserCommentEditMode; }
            set
            {
                _UserCommentEditMode = value;
                OnPropertyChanged();
            }
        }

        public int Id => TemplateBlock.BlockId;

        public string DisplayName => TemplateBlock.DisplayName;

        public bool UseOnce => TemplateBlock.UseOnce;

        PointF IBlock.Position => new PointF((float)Position.X, (float)Position.Y);

        public IEnumerable<IPort> Ports
        {
            get { return _Ports; }
            set
            {
                _Ports = value;
                OnPropertyChanged();
            }
        }

        public int BlockOrder => TemplateBlock.BlockOrder;

        public int BlockTabId => TemplateBlock.BlockTabId;

        public int BlockSubTabId => TemplateBlock.BlockSubTabId;

        public string Description => TemplateBlock.Description;

        public string DetailedDescription => TemplateBlock.DetailedDescription;

        public string GraphicOneTextLineOne => TemplateBlock.GraphicTextLine1;

        public string GraphicOneTextLineTwo => TemplateBlock.GraphicTextLine2;

        public string HexColor => TemplateBlock.HexColor;

        public string Image => TemplateBlock.Image;

        public string HelpFileLink => TemplateBlock.HelpFileLink;

        public bool IsCommentSynced => TemplateBlock.IsCommentSynced;

        public int BlockPairGroupId => TemplateBlock.BlockPairGroupId ?? 0;

        /// <summary>
        /// A placed block was offered to the user, so the pro check is behind it.
        /// </summary>
        bool IBlock.RequiresProMode => false;

        public bool SimulatedInputEnabled => TemplateBlock.SimulatedInputEnabled;

        IEnumerable<string> IBlock.ParameterIds => TemplateBlock.Parameters.OfType<RegularParameter>().Select(p => p.Name).ToList();

        Dictionary<string, ushort> IBlock.HiddenParameterIdsAndValues => TemplateBlock.Parameters.OfType<RegularParameter>()
            .Where(p => p.IsHidden).ToDictionary(p => p.Name, p => (ushort)p.HiddenSetValue);

        IEnumerable<BitParameterInfo> IBlock.BitParameters => TemplateBlock.Parameters.OfType<BitParameter>().Select(p => p.Info).ToList();

        public Dictionary<string, int> AnalogOutputParameterIdsAndValues => TemplateBlock.AnalogOutputParameterIdsAndValues;

        private void OnTemplateBlockChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TemplateBlock.SyncedUserComment))
            {
                OnPropertyChanged(nameof(UserComment));
            }
        }
    }
}
