using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DriveWorksEZ.UIHelperClasses
{
    /// <summary>
    /// Visible when the two bound values are the same object (such as a page and the active page), else collapsed.
    /// </summary>
    public class SameItemVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.Length == 2 && ReferenceEquals(values[0], values[1]) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
