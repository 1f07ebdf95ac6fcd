using DriveWorksEZ.Strings;

namespace DriveWorksEZ.Utilities
{
    /// <summary>
    /// Looks up the program's texts (Strings/Text.resx) in the current UI language.
    /// </summary>
    public static class CultureManager
    {
        public static string GetLocalizedString(string key)
        {
            return Text.ResourceManager.GetString(key, Text.Culture);
        }
    }
}
