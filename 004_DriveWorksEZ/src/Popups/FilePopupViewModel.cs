using DmcLib.Wpf.Commands;
using DriveWorksEZ.Core;
using DriveWorksEZ.Properties;
using System.IO;
using System.Windows.Forms;
using System.Windows.Input;

namespace DriveWorksEZ.Popups
{
    /// <summary>
    /// Base of the popups that ask for a folder and a file name.
    /// </summary>
    public abstract class FilePopupViewModel : PopupViewModel
    {
        private string _Directory;
        private string _FileName;

        protected FilePopupViewModel()
        {
            BrowseForDirectoryCommand = new RelayCommand(_ => BrowseForDirectory());
        }

        public string Directory
        {
            get { return _Directory; }
            set { SetProperty(ref _Directory, value); }
        }

        /// <summary>
        /// The file name without its extension.
        /// </summary>
        public string FileName
        {
            get { return _FileName; }
            set { SetProperty(ref _FileName, value); }
        }

        public ICommand BrowseForDirectoryCommand { get; private set; }

        /// <summary>
        /// Starts in the open project's folder, else the folder for new projects.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            Directory = Session.ProjectInfo?.Directory ?? Settings.Default.ProjectDirectory;
        }

        /// <summary>
        /// True while the file name is not empty and has no character a file name cannot hold.
        /// </summary>
        protected bool IsFileNameValid(object parameter)
        {
            return !string.IsNullOrWhiteSpace(FileName) && FileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        private void BrowseForDirectory()
        {
            var dialog = new FolderBrowserDialog { SelectedPath = Directory };
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                Directory = dialog.SelectedPath;
                Settings.Default.LastUsedDirectory = dialog.SelectedPath;
            }
        }
    }
}
