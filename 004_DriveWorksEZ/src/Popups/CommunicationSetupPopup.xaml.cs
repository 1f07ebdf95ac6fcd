/*
 * Keeps a running count of validation errors raised by the drive IP and timeout text boxes and
 * exposes whether any are outstanding through the bindable HasErrors property. The constructor
 * attaches one handler to both boxes, so errors from either box feed the same counter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DriveWorksEZ.Popups
{
    /// <summary>
    /// Interaction logic for CommunicationSetupPopup.xaml
    /// </summary>
    public partial class CommunicationSetupPopup : UserControl
    {
        public static readonly DependencyProperty HasErrorsProperty =
           DependencyProperty.Register("HasErrors", typeof(bool),
           typeof(CommunicationSetupPopup), new PropertyMetadata(false));
        public bool HasErrors
        {
            get { return (bool)GetValue(HasErrorsProperty); }
            set { SetValue(HasErrorsProperty, value); }
        }

        int totalErrors = 0;

        public CommunicationSetupPopup()
        {
            this.InitializeComponent();

            Validation.AddErrorHandler(DriveIPTextBox, OnValidationError);
            Validation.AddErrorHandler(TimeoutTextBox, OnValidationError);
        }

        private void OnValidationError(object sender, ValidationErrorEventArgs e)
        {
            // Any action other than Added is treated as a removal, so each cleared error lowers
            // the count by one.
            if (e.Action == ValidationErrorEventAction.Added)
                totalErrors++;
            else
                totalErrors--;

            HasErrors = totalErrors > 0;
        }
    }
}
