namespace DriveWorksEZ.Models
{
    /// <summary>
    /// An entry of a block's "send to" list: an analog output's name and its place in the list (0 for the default
    /// entry). Entries with the same name and place are equal, so a choice carries over to a new list.
    /// </summary>
    public record AnalogOutputSelectValue(string Value, int Order)
    {
        /// <summary>
        /// The text the list shows.
        /// </summary>
        public string DropdownValue => Value;
    }
}
