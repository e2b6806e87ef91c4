/*
 * Finds the first element of type T below a given element, searching the visual tree depth-first:
 * each child is tested, then its subtree, before the next sibling; null when there is none or no
 * element is given.
 */
using System.Windows;
using System.Windows.Media;

namespace BelsaZo.Extensions
{
    public static class VisualTreeExtension
    {
        public static T GetChildOfType<T>(this DependencyObject depObj) where T : DependencyObject
        {
            if (depObj == null) return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null) return result;
            }
            return null;
        }
    }
}
