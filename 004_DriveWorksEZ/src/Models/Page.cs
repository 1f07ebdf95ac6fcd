namespace DriveWorksEZ.Models
{
    /// <summary>
    /// A regular page of the program.
    /// </summary>
    public class Page : PageBase
    {
        public Page(BlocksGraphSource graphSource, int number, int id, string name) : base(graphSource, number, id, name)
        {
        }
    }
}
