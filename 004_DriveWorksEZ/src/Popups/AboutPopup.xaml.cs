/*
 * Gives the About popup its version text: the view model reads the file version of its own
 * assembly and puts the localized system version label before it.
 */
using DriveWorksEZ.Utilities;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Windows.Controls;

namespace DriveWorksEZ.Popups
{
    /// <summary>
    /// The program's version and copyright.
    /// </summary>
    public partial class AboutPopup : UserControl
    {
        public AboutPopup()
        {
            this.InitializeComponent();
        }
    }

    [Export]
    public class AboutViewModel : Core.PopupViewModel
    {
        /// <summary>
        /// The program's file version.
        /// </summary>
        public static string ProgramVersion => FileVersionInfo.GetVersionInfo(typeof(AboutViewModel).Assembly.Location).FileVersion;

        /// <summary>
        /// Label and version are joined with no separator, so any space between them must come from
        /// the resource text.
        /// </summary>
        public string Version => CultureManager.GetLocalizedString("SystemVersion") + ProgramVersion;
    }
}
