using DriveWorksEZ.Base;

namespace DriveWorksEZ.Utilities
{
    /// <summary>
    /// The value a job produced, or the popup that tells why it failed.
    /// </summary>
    public class Result<T>
    {
        public bool Success { get; set; }

        public T ResultValue { get; set; }

        public NotificationPopupType MessageType { get; set; }
    }
}
