using Salamandra.Windows.Extensions;
using System.Windows;
using System.Windows.Controls;

namespace Salamandra.Windows.Utils
{
    public static class ListViewUtils
    {
        /// <summary>
        /// Clears the selection when the click at the point (relative to relativeTo) is not on an
        /// item of the list.
        /// </summary>
        public static void UnselectItemsOnClick(ListView? listView, IInputElement relativeTo, Point point)
        {
            if (listView == null || relativeTo is not UIElement element)
                return;

            DependencyObject? hit = element.InputHitTest(point) as DependencyObject;

            if (hit is ListViewItem || hit.FindParent<ListViewItem>() != null)
                return;

            listView.UnselectAll();
        }

        /// <summary>
        /// Brings the item into view; when select is true it also becomes the only selected item
        /// and its row takes the keyboard focus.
        /// </summary>
        public static void ScrollIntoView(ListView listView, object item, bool select)
        {
            if (item == null)
                return;

            listView.ScrollIntoView(item);

            if (!select)
                return;

            listView.SelectedItem = item;
            listView.UpdateLayout();

            if (listView.ItemContainerGenerator.ContainerFromItem(item) is ListViewItem listViewItem)
                listViewItem.Focus();
        }
    }
}
