namespace Peltebex.Web.Common {
    /// <summary>
    /// Routes used to access the updating API on the server.
    /// </summary>
    public static class UpdateRoutes {
        /// <summary>
        /// Route for all updater-related routes.
        /// </summary>
        public const string ROUTE_PREFIX = "api/update";

        /// <summary>
        /// Route to check if an update is available.
        /// </summary>
        public const string CHECK_FOR_UPDATE = "check";

        /// <summary>
        /// Route to gain download information.
        /// </summary>
        public const string GET_DOWNLOAD_INFORMATION = "download";

        /// <summary>
        /// Route to verify the successful download of an update.
        /// </summary>
        public const string VERIFY_DOWNLOAD = "verify";

        /// <summary>
        /// Route to clear the Web server's update caches.
        /// </summary>
        public const string RESET_CACHE = "reset";
    }
}
