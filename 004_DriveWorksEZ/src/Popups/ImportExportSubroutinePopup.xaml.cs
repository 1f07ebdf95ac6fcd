using DmcLib.Wpf.Commands;
using DriveWorksEZ.Utilities;
using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Input;

namespace DriveWorksEZ.Popups
{
    /// <summary>
    /// Asks where to export the subroutine page to, or which subroutine file to import.
    /// </summary>
    public partial class ImportExportSubroutinePopup : UserControl
    {
        public ImportExportSubroutinePopup()
        {
            this.InitializeComponent();
        }
    }

    [Export]
    public class ImportExportSubroutineViewModel : FilePopupViewModel
    {
        private bool _IsExport;

        public ImportExportSubroutineViewModel()
        {
            SaveOrLoadCommand = new RelayCommand(_ => SaveOrLoadRequested?.Invoke(FileName, Directory, IsExport), IsFileNameValid);
        }

        /// <summary>
        /// True to export the subroutine page, false to import a subroutine file.
        /// </summary>
        public bool IsExport
        {
            get { return _IsExport; }
            set
            {
                SetProperty(ref _IsExport, value);
                FirePropertyChanged(nameof(HeaderText));
                FirePropertyChanged(nameof(ButtonText));
            }
        }

        public string HeaderText => CultureManager.GetLocalizedString(IsExport ? "Export_ExportSubroutine" : "Export_ImportSubroutine");

        public string ButtonText => CultureManager.GetLocalizedString(IsExport ? "Export_ExportButton" : "Export_ImportButton");

        public ICommand SaveOrLoadCommand { get; private set; }

        /// <summary>
        /// Raised with the file name, the folder and IsExport; the popup stays open until the handler closes it.
        /// </summary>
        public event Action<string, string, bool> SaveOrLoadRequested;
    }
}
