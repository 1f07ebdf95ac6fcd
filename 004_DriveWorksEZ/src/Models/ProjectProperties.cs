namespace DriveWorksEZ.Models
{
    /// <summary>
    /// The properties of a project that go to the drive with its program.
    /// </summary>
    public class ProjectProperties
    {
        /// <summary>
        /// The application ID; a project needs one above zero.
        /// </summary>
        public int SoftwareId { get; set; }
    }
}
