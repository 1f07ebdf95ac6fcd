using System;

namespace Peltebex.Web.Common
{
    /// <summary>
    /// Structure used to send information to the server to request an update.
    /// </summary>
    public struct UpdateRequest
    {
        /// <summary>
        /// Being a struct, default(UpdateRequest) skips this constructor, leaving the strings null,
        /// UserId zero and Guid equal to Guid.Empty. Copies are taken on assignment, so a setter
        /// changes only that copy.
        /// </summary>
        public UpdateRequest( string currentVersion, int userId, 
            string cultureName, Guid guid )
        {
            // Each value is stored as given, with no check for null, empty or negative input.
            CurrentVersion = currentVersion;
            UserId = userId;
            CultureName = cultureName;
            Guid = guid;
        }
        /// <summary>
        /// Gets or sets the current version.
        /// </summary>
        /// <value>
        /// The current version.
        /// </value>
        public String CurrentVersion { get; set; }

        /// <summary>
        /// Gets or sets the user identifier.
        /// </summary>
        /// <value>
        /// The user identifier that doesn't identify the user uniquely but
        /// statistically.
        /// </value>
        public Int32 UserId { get; set; }

        /// <summary>
        /// Gets or sets the name of the culture.
        /// </summary>
        /// <value>
        /// The name of the culture in which the information should be retrieved.
        /// </value>
        public String CultureName { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier that will be used to verify 
        /// that the update was downloaded.
        /// </summary>
        /// <value>
        /// The unique identifier.
        /// </value>
        public Guid Guid { get; set; }

    }
}
