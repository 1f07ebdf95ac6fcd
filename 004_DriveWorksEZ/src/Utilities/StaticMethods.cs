using DriveWorksEZ.Models;
using DriveWorksEZ.Properties;

namespace DriveWorksEZ.Utilities
{
    /// <summary>
    /// Answers about the program's users.
    /// </summary>
    public static class StaticMethods
    {
        /// <summary>
        /// True only for a user ID the user settings list as pro; every other ID, null included, is a standard user.
        /// </summary>
        public static bool IsProUser(string userId)
        {
            return userId != null && Settings.Default.ProUsers.Contains(userId);
        }

        /// <summary>
        /// True when the user ID is this computer's primary user or one of its secondary users.
        /// </summary>
        public static bool IsUserRegistered(string userId, UserInfo userInfo)
        {
            return userId == userInfo.PrimaryUser || userInfo.SecondaryUsers.Contains(userId);
        }
    }
}
