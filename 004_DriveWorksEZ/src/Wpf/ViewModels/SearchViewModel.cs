using DmcLib.Wpf.Commands;
using DriveWorksEZ.Core;
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace DriveWorksEZ.Wpf.ViewModels
{
    /// <summary>
    /// The search popup: the text to find in the project's blocks and comments, and how to match it; the programming
    /// screen's result filter reads the same values after the popup has closed.
    /// </summary>
    [Export]
    public class SearchViewModel : PopupViewModel
    {
        private string _SearchText = string.Empty;
        private bool _IsMatchCase;
        private bool _IsMatchWholeWord;

        public SearchViewModel()
        {
            FindAllCommand = new RelayCommand(_ => SearchRequested?.Invoke(this, EventArgs.Empty, SearchText, IsMatchCase, IsMatchWholeWord));
        }

        public string SearchText
        {
            get { return _SearchText; }
            set { SetProperty(ref _SearchText, value); }
        }

        public bool IsMatchCase
        {
            get { return _IsMatchCase; }
            set { SetProperty(ref _IsMatchCase, value); }
        }

        public bool IsMatchWholeWord
        {
            get { return _IsMatchWholeWord; }
            set { SetProperty(ref _IsMatchWholeWord, value); }
        }

        public ICommand FindAllCommand { get; private set; }

        /// <summary>
        /// Raised with the popup as sender, the text and the match options; the handler closes the popup.
        /// </summary>
        public event Action<object, EventArgs, string, bool, bool> SearchRequested;
    }
}
