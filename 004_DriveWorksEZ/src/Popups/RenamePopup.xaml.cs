/*
 * Asks for the name of a new or renamed page or subroutine. Initialize must run first: it keeps
 * the request, shows the request's current name, and picks the header and button text from the
 * request's PopupType. Save closes the popup and hands the request's CustomData and the entered
 * name to the request's SaveAction.
 */
using DmcLib.Wpf.Commands;
using DriveWorksEZ.UIHelperClasses;
using DriveWorksEZ.Utilities;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Input;

namespace DriveWorksEZ.Popups
{
    /// <summary>
    /// Asks for the name of a new or renamed page or subroutine.
    /// </summary>
    public partial class RenamePopup : UserControl
    {
        public RenamePopup()
        {
            this.InitializeComponent();
        }
    }

    [Export]
    public class RenamePopupViewModel : Core.PopupViewModel
    {
        /// <summary>
        /// Set by Initialize and read by Save; it is null until Initialize has run.
        /// </summary>
        private RenamePopupEventArgs request;
        private string _Value;

        public RenamePopupViewModel()
        {
            // Save can run only while the name has at least one character that is not whitespace.
            SaveCommand = new RelayCommand(_ => Save(), _ => !string.IsNullOrWhiteSpace(Value));
        }

        public string Value
        {
            get { return _Value; }
            set { SetProperty(ref _Value, value); }
        }

        public string HeaderText { get; private set; }

        public string ButtonText { get; private set; }

        public ICommand SaveCommand { get; private set; }

        /// <summary>
        /// Shows the request's name; saving hands the name to its SaveAction.
        /// </summary>
        public void Initialize(RenamePopupEventArgs e)
        {
            Initialize();
            request = e;
            Value = e.Value;
            switch (e.PopupType)
            {
                case RenamePopupType.NewPage:
                    HeaderText = CultureManager.GetLocalizedString("RenameBox_CreatePage");
                    break;
                case RenamePopupType.Subroutine:
                    HeaderText = CultureManager.GetLocalizedString("RenameBox_CreateSubroutine");
                    break;
                case RenamePopupType.SubroutinePage:
                    HeaderText = CultureManager.GetLocalizedString("RenameBox_RenameSubroutine");
                    break;
                // Any PopupType other than the three above gets the rename-page header.
                default:
                    HeaderText = CultureManager.GetLocalizedString("RenameBox_RenamePage");
                    break;
            }
            // Only NewPage and Subroutine create something. For example, SubroutinePage gets the
            // rename-subroutine header and the Rename button.
            bool isNew = e.PopupType == RenamePopupType.NewPage || e.PopupType == RenamePopupType.Subroutine;
            ButtonText = CultureManager.GetLocalizedString(isNew ? "RenameBox_Create" : "RenameBox_Rename");
            // HeaderText and ButtonText raise no change notice from their setters, so it is raised
            // here by hand.
            FirePropertyChanged(nameof(HeaderText));
            FirePropertyChanged(nameof(ButtonText));
        }

        private void Save()
        {
            CloseCommand.Execute(null);
            // The name is passed as typed, without trimming.
            request.SaveAction(request.CustomData, Value);
        }
    }
}
