using System.Windows;
using System.Windows.Media;

namespace DriveWorksEZ.Utilities
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The first element of the type below the element in the visual tree (depth first), or null.
        /// </summary>
        public static T FindChildByType<T>(this DependencyObject element) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                var found = child as T ?? child.FindChildByType<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
