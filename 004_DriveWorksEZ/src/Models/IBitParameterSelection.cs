namespace DriveWorksEZ.Models
{
    /// <summary>
    /// A choice of a bit parameter: the bits of the base parameter (under the mask) that select it.
    /// </summary>
    public interface IBitParameterSelection
    {
        int Id { get; }

        string Name { get; }

        int BitSelectionValue { get; }

        /// <summary>
        /// BitSelectionValue as a string of '0' and '1', bit 0 last, as long as the parameter's BitMask.
        /// </summary>
        string BitSelectionString { get; }
    }
}
