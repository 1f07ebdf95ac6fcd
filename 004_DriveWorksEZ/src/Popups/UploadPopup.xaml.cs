using DmcLib.Wpf.Commands;
using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Input;

namespace DriveWorksEZ.Popups
{
    /// <summary>
    /// Asks where the project made from the drive's program goes.
    /// </summary>
    public partial class UploadPopup : UserControl
    {
        public UploadPopup()
        {
            this.InitializeComponent();
        }
    }

    [Export]
    public class UploadViewModel : FilePopupViewModel
    {
        public UploadViewModel()
        {
            SubmitCommand = new RelayCommand(_ => Submit(), IsFileNameValid);
        }

        public ICommand SubmitCommand { get; private set; }

        /// <summary>
        /// Raised with the folder and the project name once the popup has closed.
        /// </summary>
        public event Action<string, string> UploadRequested;

        private void Submit()
        {
            CloseCommand.Execute(null);
            UploadRequested?.Invoke(Directory, FileName);
        }
    }
}
