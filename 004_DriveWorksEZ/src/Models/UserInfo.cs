using DriveWorksEZ.Properties;
using System.Collections.Generic;

namespace DriveWorksEZ.Models
{
    /// <summary>
    /// The users of this computer, as kept in the user settings.
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// The user ID of the program's user; null until one is registered.
        /// </summary>
        public string PrimaryUser => Settings.Default.PrimaryUser;

        /// <summary>
        /// The user IDs of further users whose projects this user may open.
        /// </summary>
        public List<string> SecondaryUsers => Settings.Default.SecondaryUsers;
    }
}
