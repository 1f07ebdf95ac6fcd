using DriveWorksEZ.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;

namespace DriveWorksEZ.Core
{
    /// <summary>
    /// What the program knows while it runs: the open project, the user and the drive models at hand.
    /// </summary>
    [Export]
    public class Session : BindableBase
    {
        private ProjectInfo _ProjectInfo;
        private bool _IsBusy;
        private bool _ShowBusy;

        /// <summary>
        /// The open project; null while none is open.
        /// </summary>
        public ProjectInfo ProjectInfo
        {
            get { return _ProjectInfo; }
            set
            {
                if (SetProperty(ref _ProjectInfo, value))
                {
                    FirePropertyChanged(nameof(IsProjectOpen));
                }
            }
        }

        public bool IsProjectOpen => ProjectInfo != null;

        public UserInfo UserInfo { get; } = new UserInfo();

        /// <summary>
        /// The secondary user chosen in the user list, whom the remove-user popup removes.
        /// </summary>
        public string UserToRemove { get; set; }

        /// <summary>
        /// The drive models found in the drive-model folder.
        /// </summary>
        public List<string> DatabaseNames { get; set; } = new List<string>();

        /// <summary>
        /// The platforms of each drive model, by drive model.
        /// </summary>
        public Dictionary<string, IList<string>> PlatformCollection { get; set; } = new Dictionary<string, IList<string>>();

        /// <summary>
        /// The text on the system clipboard (copy and paste of diagram parts go through it); empty when it holds none.
        /// </summary>
        public string ClipboardData => Clipboard.ContainsText() ? Clipboard.GetText() : string.Empty;

        /// <summary>
        /// True while a job runs that other jobs must wait for.
        /// </summary>
        public bool IsBusy
        {
            get { return _IsBusy; }
            set { SetProperty(ref _IsBusy, value); }
        }

        /// <summary>
        /// True while the main window shows the busy text.
        /// </summary>
        public bool ShowBusy
        {
            get { return _ShowBusy; }
            set { SetProperty(ref _ShowBusy, value); }
        }

        /// <summary>
        /// Raised after the program's language changed, so texts built in code are built again.
        /// </summary>
        public event EventHandler LanguageChanged;

        /// <summary>
        /// Forgets the open project; every new project starts a new session.
        /// </summary>
        public void ClearSessionData()
        {
            ProjectInfo = null;
        }
    }
}
