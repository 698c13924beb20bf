using System.Windows;
using System.Windows.Media;

namespace Salamandra.Windows.Extensions
{
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// Depth-first search of the visual tree below the element for the first child of type T.
        /// </summary>
        public static T? GetChildOfType<T>(this DependencyObject? element) where T : DependencyObject
        {
            if (element == null)
                return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                T? result = child as T ?? child.GetChildOfType<T>();

                if (result != null)
                    return result;
            }

            return null;
        }

        /// <summary>
        /// Walks up the visual tree (the logical tree for content elements such as a Run) and
        /// returns the first parent of type T.
        /// </summary>
        public static T? FindParent<T>(this DependencyObject? child) where T : DependencyObject
        {
            DependencyObject? parent = GetParent(child);

            while (parent != null)
            {
                if (parent is T found)
                    return found;

                parent = GetParent(parent);
            }

            return null;
        }

        private static DependencyObject? GetParent(DependencyObject? element)
        {
            if (element == null)
                return null;

            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
                return VisualTreeHelper.GetParent(element) ?? LogicalTreeHelper.GetParent(element);

            return LogicalTreeHelper.GetParent(element);
        }
    }
}
