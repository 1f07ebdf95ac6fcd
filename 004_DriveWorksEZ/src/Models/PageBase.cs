using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using DriveWorksEZ.Core;

namespace DriveWorksEZ.Models
{
    /// <summary>
    /// A page of the project: a diagram of blocks and links held by its graph source, and what is selected on it.
    /// </summary>
    public abstract class PageBase : BindableBase
    {
        private BlocksGraphSource _GraphSource;
        private string _Name;
        private BlockModel _SelectedBlock;
        private BlockModel _BlockPropertiesBlock;
        private Parameter _SelectedParameter;
        private bool _IsItemSelected;
        private bool _ContextMenuOpened;

        protected PageBase(BlocksGraphSource graphSource, int number, int id, string name)
        {
            GraphSource = graphSource;
            Number = number;
            ID = id;
            _Name = name;
        }

        /// <summary>
        /// Raised with the newly selected block (null when the selection is cleared).
        /// </summary>
        public event EventHandler<BlockModel> BlockSelected;

        /// <summary>
        /// Raised with the page's number of links when a link is added or removed.
        /// </summary>
        public event EventHandler<int> NumConnectionsChanged;

        /// <summary>
        /// The page's id, unique over all pages.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// The page's number among the pages of its kind (for a subroutine page, the subroutine's number).
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// The page's name; a new name passes through ValidatePageName, which keeps names unique.
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set
            {
                var name = ValidatePageName != null && value != _Name ? ValidatePageName(value) : value;
                SetProperty(ref _Name, name);
            }
        }

        public Func<string, string> ValidatePageName { get; set; }

        /// <summary>
        /// The page's blocks and links; the page reports changes of its links.
        /// </summary>
        public BlocksGraphSource GraphSource
        {
            get { return _GraphSource; }
            set
            {
                if (_GraphSource != null)
                {
                    _GraphSource.InternalLinks.CollectionChanged -= OnLinksChanged;
                }
                _GraphSource = value;
                if (_GraphSource != null)
                {
                    _GraphSource.InternalLinks.CollectionChanged += OnLinksChanged;
                }
                FirePropertyChanged();
            }
        }

        /// <summary>
        /// The saved diagram the page's diagram loads when it is shown; cleared once loaded.
        /// </summary>
        public string SerializedDiagram { get; set; }

        /// <summary>
        /// True once the page's diagram has loaded its blocks.
        /// </summary>
        public bool BlocksAdded { get; set; }

        /// <summary>
        /// True for a page rebuilt from a drive's program.
        /// </summary>
        public bool Decompiled { get; set; }

        /// <summary>
        /// The selected block; a block selected becomes the block the properties show.
        /// </summary>
        public BlockModel SelectedBlock
        {
            get { return _SelectedBlock; }
            set
            {
                var previous = _SelectedBlock;
                if (SetProperty(ref _SelectedBlock, value))
                {
                    if (previous != null)
                    {
                        PreviouslySelectedBlock = previous;
                    }
                    if (value != null)
                    {
                        BlockPropertiesBlock = value;
                    }
                    BlockSelected?.Invoke(this, value);
                }
            }
        }

        /// <summary>
        /// The block selected before the current selection.
        /// </summary>
        public BlockModel PreviouslySelectedBlock { get; set; }

        /// <summary>
        /// The block whose properties are shown; it stays when the selection is cleared.
        /// </summary>
        public BlockModel BlockPropertiesBlock
        {
            get { return _BlockPropertiesBlock; }
            set { SetProperty(ref _BlockPropertiesBlock, value); }
        }

        /// <summary>
        /// The parameter picked in the block's properties.
        /// </summary>
        public Parameter SelectedParameter
        {
            get { return _SelectedParameter; }
            set { SetProperty(ref _SelectedParameter, value); }
        }

        public bool IsItemSelected
        {
            get { return _IsItemSelected; }
            set { SetProperty(ref _IsItemSelected, value); }
        }

        /// <summary>
        /// True when the diagram's context menu was opened on a selected block.
        /// </summary>
        public bool ContextMenuOpened
        {
            get { return _ContextMenuOpened; }
            set { SetProperty(ref _ContextMenuOpened, value); }
        }

        public IEnumerable<BlockModel> GetAllBlocks()
        {
            return GraphSource.InternalItems.OfType<BlockModel>();
        }

        private void OnLinksChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NumConnectionsChanged?.Invoke(this, GraphSource.InternalLinks.Count);
        }
    }
}
