using DriveWorksEZ.Models;

namespace DriveWorksEZ.Utilities
{
    /// <summary>
    /// Answers about the program's users.
    /// </summary>
    public static class StaticMethods
    {
        /// <summary>
        /// Whether a user holds the paid pro licence is the answer of the maker's licence service, which is not rebuilt
        /// here; so every ID, null included, is a standard user (false).
        /// </summary>
        public static bool IsProUser(string userId)
        {
            return false;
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
