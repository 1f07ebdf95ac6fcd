using DmcLib.Wpf.Commands;
using DriveWorksEZ.Base;
using DriveWorksEZ.Utilities;
using System.ComponentModel.Composition;
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;

namespace DriveWorksEZ.Popups
{
    /// <summary>
    /// Asks which pages go into the project report and where it goes.
    /// </summary>
    public partial class ExportPopup : UserControl
    {
        public ExportPopup()
        {
            this.InitializeComponent();
        }
    }

    /// <summary>
    /// Writes the project report, as PDF or as an Excel workbook, of all pages or of the current one.
    /// </summary>
    [Export]
    public partial class ExportViewModel : FilePopupViewModel
    {
        /// <summary>
        /// The programming screen's view model that asked for the report.
        /// </summary>
        private object source;
        private bool _ExportAllPages = true;

        [Import]
        private IParameterEngine ParameterEngine { get; set; }

        public ExportViewModel()
        {
            ExportCommand = new RelayCommand(_ => Export(), IsFileNameValid);
        }

        public bool IsExcel { get; private set; }

        public bool ExportAllPages
        {
            get { return _ExportAllPages; }
            set { SetProperty(ref _ExportAllPages, value); }
        }

        public string HeaderText => CultureManager.GetLocalizedString(IsExcel ? "ReportGeneration_Excel" : "ReportGeneration_PDF");

        public ICommand ExportCommand { get; private set; }

        /// <summary>
        /// Sets the popup up for the screen's view model that asked, as a PDF or an Excel export named after the
        /// project.
        /// </summary>
        public void Initialize(object source, bool excel)
        {
            Initialize();
            this.source = source;
            IsExcel = excel;
            FileName = Session.ProjectInfo?.Name;
            FirePropertyChanged(nameof(HeaderText));
        }

        private void Export()
        {
            CloseCommand.Execute(null);
            WriteReport(Path.Combine(Directory, FileName + (IsExcel ? ".xlsx" : ".pdf")));
        }

        /// <summary>
        /// Writes the report of the source's pages to the path (ExportViewModel.Report.cs).
        /// </summary>
        partial void WriteReport(string path);
    }
}
