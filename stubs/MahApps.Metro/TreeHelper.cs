// Stand-in for MahApps.Metro (third-party UI library): TreeHelper.FindChild.
using System.Windows;
using System.Windows.Media;

namespace MahApps.Metro.Controls
{
    public static class TreeHelper
    {
        /// <summary>
        /// Depth-first search of the visual tree below parent for an element of type T whose Name
        /// is childName (any name when childName is empty). Null when none is found.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null) return null;
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T typed && (string.IsNullOrEmpty(childName) || (child as FrameworkElement)?.Name == childName))
                {
                    return typed;
                }
                T found = FindChild<T>(child, childName);
                if (found != null) return found;
            }
            return null;
        }
    }
}
