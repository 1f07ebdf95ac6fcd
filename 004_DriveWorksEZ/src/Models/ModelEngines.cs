using DriveWorksEZ.Base;

namespace DriveWorksEZ.Models
{
    /// <summary>
    /// The engines the models read drive-model data through (a parameter's register and limits, a subroutine's
    /// registers); the programming view model sets them once its imports are filled.
    /// </summary>
    public static class ModelEngines
    {
        public static IParameterEngine ParameterEngine { get; set; }

        public static IDatabaseEngine DatabaseEngine { get; set; }
    }
}
