using DmcLib.Wpf.Commands;
using DriveWorksEZ.Base;
using DriveWorksEZ.Properties;
using DriveWorksEZ.Utilities;
using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Input;

namespace DriveWorksEZ.Popups
{
    /// <summary>
    /// Adds a secondary user, or removes the one chosen in the user list.
    /// </summary>
    public partial class AddRemoveUserPopup : UserControl
    {
        public AddRemoveUserPopup()
        {
            this.InitializeComponent();
        }
    }

    [Export]
    public class AddRemoveUserViewModel : Core.PopupViewModel
    {
        private string _UserId;

        public AddRemoveUserViewModel()
        {
            ApplyCommand = new RelayCommand(_ => Apply(), _ => !string.IsNullOrWhiteSpace(UserId));
        }

        /// <summary>
        /// True to remove the user, false to add one.
        /// </summary>
        public bool IsRemove { get; private set; }

        public string UserId
        {
            get { return _UserId; }
            set { SetProperty(ref _UserId, value); }
        }

        public string HeaderText => CultureManager.GetLocalizedString(IsRemove ? "User_RemoveHeader" : "User_AddHeader");

        public string ButtonText => CultureManager.GetLocalizedString(IsRemove ? "User_RemoveButton" : "User_AddButton");

        public ICommand ApplyCommand { get; private set; }

        /// <summary>
        /// Raised after a user was added or removed, so the allowed connections are counted again.
        /// </summary>
        public event EventHandler UserListChanged;

        /// <summary>
        /// Raised after a user was added or removed, so the shown secondary users are read again.
        /// </summary>
        public event EventHandler UpdateSecondaryUserList;

        /// <summary>
        /// Sets the popup up to remove the user chosen in the list, or to add one.
        /// </summary>
        public void Initialize(bool remove)
        {
            Initialize();
            IsRemove = remove;
            UserId = remove ? Session.UserToRemove : null;
            FirePropertyChanged(nameof(IsRemove));
            FirePropertyChanged(nameof(HeaderText));
            FirePropertyChanged(nameof(ButtonText));
        }

        /// <summary>
        /// Only a pro primary user may add secondary users; the user settings keep the list.
        /// </summary>
        private void Apply()
        {
            var users = Session.UserInfo.SecondaryUsers;
            if (IsRemove)
            {
                users.Remove(UserId);
            }
            else if (!StaticMethods.IsProUser(Session.UserInfo.PrimaryUser))
            {
                MainWindowViewModel.ShowNotificationPopup(NotificationPopupType.SecondaryUserMustBePro);
                return;
            }
            else if (!users.Contains(UserId))
            {
                users.Add(UserId);
            }
            Settings.Default.Save();
            CloseCommand.Execute(null);
            UserListChanged?.Invoke(this, EventArgs.Empty);
            UpdateSecondaryUserList?.Invoke(this, EventArgs.Empty);
        }
    }
}
