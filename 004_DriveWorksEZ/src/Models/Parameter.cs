using DriveWorksEZ.Core;

namespace DriveWorksEZ.Models
{
    /// <summary>
    /// A setting a block relates to, shown in the block's properties.
    /// </summary>
    public abstract class Parameter : BindableBase
    {
        public string Name { get; set; }
    }
}
