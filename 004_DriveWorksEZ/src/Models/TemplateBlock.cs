using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using DmcLib.Threading;
using DriveWorksEZ.Base;
using DriveWorksEZ.Base.Data;
using DriveWorksEZ.Core;

namespace DriveWorksEZ.Models
{
    /// <summary>
    /// A block of the palette, made from a drive model's template block; the blocks placed on pages share it, with its
    /// parameters, its "send to" choice, its simulated value and its synced comment.
    /// </summary>
    public class TemplateBlock : BindableBase
    {
        private SynchronizedObservableCollection<Parameter> _Parameters;
        private AnalogOutputSelectValue _AnalogOutputSelectedValue;
        private string _SyncedUserComment;
        private double _SimulatedValue;
        private bool _ForceEnabled;
        private int? _BlockPairGroupId;
        private string _DisplayName;

        public TemplateBlock(IEnumerable<IPort> ports)
        {
            Ports = ports.ToList();
            Parameters = new SynchronizedObservableCollection<Parameter>();
        }

        /// <summary>
        /// Raised when the user changes the comment shared by the blocks of the pair group.
        /// </summary>
        public event EventHandler SyncedCommentUpdated;

        /// <summary>
        /// Raised when a comment of the block changes.
        /// </summary>
        public event EventHandler CommentUpdated;

        /// <summary>
        /// Raised with the new choice when the user picks where the block's value is sent.
        /// </summary>
        public event EventHandler<AnalogOutputSelectValue> AnalogOutputSelectedValueChanged;

        public event EventHandler<double> SimulatedValueChanged;

        public event EventHandler<bool> ForceEnabledChanged;

        /// <summary>
        /// The drive model's id of the block, as the compilation engine knows it.
        /// </summary>
        public int Id => BlockId;

        public int BlockId { get; set; }

        public int BlockOrder { get; set; }

        public int BlockTabId { get; set; }

        public int BlockSubTabId { get; set; }

        public string DisplayName
        {
            get { return _DisplayName; }
            set { SetProperty(ref _DisplayName, value); }
        }

        public string Description { get; set; }

        public string DetailedDescription { get; set; }

        public bool UseOnce { get; set; }

        public string GraphicTextLine1 { get; set; }

        public string GraphicTextLine2 { get; set; }

        public string HexColor { get; set; }

        public string Image { get; set; }

        public string HelpFileLink { get; set; }

        public bool IsCommentSynced { get; set; }

        /// <summary>
        /// The group of blocks that share a synced comment; null (from the drive model's 0) is no group.
        /// </summary>
        public int? BlockPairGroupId
        {
            get { return _BlockPairGroupId; }
            set { _BlockPairGroupId = value == 0 ? null : value; }
        }

        public bool SimulatedInputEnabled { get; set; }

        public IEnumerable<IPort> Ports { get; }

        public IEnumerable<IPort> InputPorts => Ports.Where(p => p.Type.IsInputPort());

        public IEnumerable<IPort> OutputPorts => Ports.Where(p => p.Type.IsOutputPort());

        /// <summary>
        /// True when the block's value is logical (its output is digital), false when numeric.
        /// </summary>
        public bool IsLogicBlock => OutputPorts.Any(p => p.Type == PortType.DigitalOutput);

        /// <summary>
        /// True for an input block whose value the simulated drive takes from the program.
        /// </summary>
        public bool IsCommPort => SimulatedInputEnabled && !InputPorts.Any();

        /// <summary>
        /// True when the block's value can be sent to an analog output.
        /// </summary>
        public bool IsAnalogOutputAssignable => AnalogOutputParameterIdsAndValues.Count > 0;

        public SynchronizedObservableCollection<Parameter> Parameters
        {
            get { return _Parameters; }
            set
            {
                if (_Parameters != null)
                {
                    _Parameters.CollectionChanged -= OnParametersChanged;
                }
                _Parameters = value;
                _Parameters.CollectionChanged += OnParametersChanged;
                FirePropertyChanged();
                FirePropertyChanged(nameof(VisibleParameters));
            }
        }

        /// <summary>
        /// The parameters the block's properties show: not the hidden ones, not the analog output select parameters
        /// (the "send to" choice sets them), and of the parameters that belong to an analog output only those of the
        /// chosen output.
        /// </summary>
        public IEnumerable<Parameter> VisibleParameters
        {
            get
            {
                var chosenOutput = AnalogOutputParameterIdsAndSelectValues.FirstOrDefault(p => p.Value == AnalogOutputSelectedValue?.Value).Key;
                var outputRelations = AnalogOutputParameterRelationships.Where(r => AnalogOutputParameterIdsAndValues.ContainsKey(r.AnalogOutputParameterId)).ToList();
                return Parameters.Where(p => !(p is RegularParameter r)
                    || (!r.IsHidden && !r.IsAnalogOutputParameter
                        && outputRelations.Where(o => o.ParameterId == r.Name).All(o => o.AnalogOutputParameterId == chosenOutput))).ToList();
            }
        }

        /// <summary>
        /// The analog output select parameters the block's value can be sent to, with the value that selects the block.
        /// </summary>
        public Dictionary<string, int> AnalogOutputParameterIdsAndValues { get; set; } = new Dictionary<string, int>();

        /// <summary>
        /// The "send to" name of each analog output select parameter of the block.
        /// </summary>
        public Dictionary<string, string> AnalogOutputParameterIdsAndSelectValues { get; set; } = new Dictionary<string, string>();

        public SynchronizedObservableCollection<AnalogOutputSelectValue> AnalogOutputSelectValues { get; set; }

        public IEnumerable<AnalogOutputParameterRelationship> AnalogOutputParameterRelationships { get; set; } = new List<AnalogOutputParameterRelationship>();

        /// <summary>
        /// Where the block's value is sent; a change by the user raises AnalogOutputSelectedValueChanged.
        /// </summary>
        public AnalogOutputSelectValue AnalogOutputSelectedValue
        {
            get { return _AnalogOutputSelectedValue; }
            set
            {
                if (SetProperty(ref _AnalogOutputSelectedValue, value))
                {
                    FirePropertyChanged(nameof(VisibleParameters));
                    AnalogOutputSelectedValueChanged?.Invoke(this, value);
                }
            }
        }

        /// <summary>
        /// The comment of every block of the pair group.
        /// </summary>
        public string SyncedUserComment
        {
            get { return _SyncedUserComment; }
            set
            {
                if (SetProperty(ref _SyncedUserComment, value))
                {
                    SyncedCommentUpdated?.Invoke(this, EventArgs.Empty);
                    OnCommentUpdated();
                }
            }
        }

        /// <summary>
        /// The value the block gives while simulated.
        /// </summary>
        public double SimulatedValue
        {
            get { return _SimulatedValue; }
            set
            {
                if (SetProperty(ref _SimulatedValue, value))
                {
                    SimulatedValueChanged?.Invoke(this, value);
                }
            }
        }

        /// <summary>
        /// True while the simulated value is forced onto the running simulation.
        /// </summary>
        public bool ForceEnabled
        {
            get { return _ForceEnabled; }
            set
            {
                if (SetProperty(ref _ForceEnabled, value))
                {
                    ForceEnabledChanged?.Invoke(this, value);
                }
            }
        }

        /// <summary>
        /// Sets the "send to" choice from the current values of the block's parameters: the analog output whose select
        /// parameter holds the block's value, else the default entry. No change event is raised.
        /// </summary>
        public void UpdateAnalogOutputSelectedValue()
        {
            var values = Parameters.OfType<RegularParameter>().ToList();
            var selecting = AnalogOutputParameterIdsAndValues.FirstOrDefault(a => values.Any(p => p.Name == a.Key && p.CurrentValue == a.Value)).Key;
            var selectValue = selecting != null && AnalogOutputParameterIdsAndSelectValues.TryGetValue(selecting, out var name) ? name : null;
            var choice = AnalogOutputSelectValues?.FirstOrDefault(v => selectValue == null ? v.Order == 0 : v.Value == selectValue);
            if (SetProperty(ref _AnalogOutputSelectedValue, choice, nameof(AnalogOutputSelectedValue)))
            {
                FirePropertyChanged(nameof(VisibleParameters));
            }
        }

        /// <summary>
        /// Tells the block's properties to show its parameters again.
        /// </summary>
        public void UpdateParameters()
        {
            FirePropertyChanged(nameof(VisibleParameters));
        }

        /// <summary>
        /// Raises CommentUpdated for a comment of one of the block's placed blocks.
        /// </summary>
        internal void OnCommentUpdated()
        {
            CommentUpdated?.Invoke(this, EventArgs.Empty);
        }

        private void OnParametersChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            FirePropertyChanged(nameof(VisibleParameters));
        }
    }
}
