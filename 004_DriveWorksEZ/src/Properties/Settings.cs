/*
 * Holds the user-scoped settings as properties of an ApplicationSettingsBase. Each property reads
 * and writes the base indexer under its own name, and its default text is converted to the
 * property's type. Default is the single shared instance that the rest of the program reads and
 * writes.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Windows;

namespace DriveWorksEZ.Properties
{
    /// <summary>
    /// The user's settings, kept in the user's own configuration file; Save writes them.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that its settings can be used from several threads.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// The folder new projects go to.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ProjectDirectory
        {
            // nameof makes the stored key the property's name, so renaming a property changes its
            // key and no longer finds a value saved under the old one.
            get { return (string)this[nameof(ProjectDirectory)]; }
            set { this[nameof(ProjectDirectory)] = value; }
        }

        /// <summary>
        /// The folder last chosen in a folder or file dialog.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastUsedDirectory
        {
            get { return (string)this[nameof(LastUsedDirectory)]; }
            set { this[nameof(LastUsedDirectory)] = value; }
        }

        /// <summary>
        /// The drive model of the last new project.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string DriveModel
        {
            get { return (string)this[nameof(DriveModel)]; }
            set { this[nameof(DriveModel)] = value; }
        }

        /// <summary>
        /// The text "200" is converted to a GridLength of 200 pixels.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("200")]
        public GridLength ConsoleHeight
        {
            get { return (GridLength)this[nameof(ConsoleHeight)]; }
            set { this[nameof(ConsoleHeight)] = value; }
        }

        /// <summary>
        /// "False" and "True" are converted to bool values.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ConsoleExpanded
        {
            get { return (bool)this[nameof(ConsoleExpanded)]; }
            set { this[nameof(ConsoleExpanded)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int ConsoleSelectedTabIndex
        {
            // 0 is the first tab of the console.
            get { return (int)this[nameof(ConsoleSelectedTabIndex)]; }
            set { this[nameof(ConsoleSelectedTabIndex)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool HeaderExpanded
        {
            get { return (bool)this[nameof(HeaderExpanded)]; }
            set { this[nameof(HeaderExpanded)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool BlockPropertiesExpanded
        {
            get { return (bool)this[nameof(BlockPropertiesExpanded)]; }
            set { this[nameof(BlockPropertiesExpanded)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool SnapToItemsEnabled
        {
            get { return (bool)this[nameof(SnapToItemsEnabled)]; }
            set { this[nameof(SnapToItemsEnabled)] = value; }
        }

        /// <summary>
        /// The user ID of the program's user; none until one is registered.
        /// </summary>
        [UserScopedSetting]
        public string PrimaryUser
        {
            // The class has no setter and no DefaultSettingValue for this setting, so it gives no
            // default text and this class never writes a value.
            get { return (string)this[nameof(PrimaryUser)]; }
        }

        /// <summary>
        /// "&lt;ArrayOfString /&gt;" is the XML form of an empty string list, so the default is an
        /// empty List. The list has no setter, but its items can be changed in place and then
        /// saved.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("<ArrayOfString />")]
        public List<string> SecondaryUsers
        {
            get { return (List<string>)this[nameof(SecondaryUsers)]; }
        }
    }
}
