/*
 * Draws a small filled triangle over the adorned header: pointing up for ascending and down for
 * descending. It takes no hit tests, so clicks still reach the header beneath it. A header
 * narrower than 20 units gets no arrow at all.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Salamandra.Controls
{
    /// <summary>
    /// Draws a sort arrow at the right of a column header.
    /// </summary>
    public class SortAdorner : Adorner
    {
        /// <summary>
        /// Both triangles are 7 units wide and 4 high; the offsets in OnRender are set for that
        /// size.
        /// </summary>
        private static readonly Geometry AscendingGeometry = Geometry.Parse("M 0 4 L 3.5 0 L 7 4 Z");
        private static readonly Geometry DescendingGeometry = Geometry.Parse("M 0 0 L 3.5 4 L 7 0 Z");

        public ListSortDirection Direction { get; }

        public SortAdorner(UIElement element, ListSortDirection direction) : base(element)
        {
            Direction = direction;
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (AdornedElement.RenderSize.Width < 20)
                return;

            // The arrow's left edge sits 15 units from the right, so it ends 8 units short of the
            // edge. The vertical offset roughly centres it. On a 100 by 25 header it is drawn from
            // (85, 10).
            var transform = new TranslateTransform(AdornedElement.RenderSize.Width - 15, (AdornedElement.RenderSize.Height - 5) / 2);

            drawingContext.PushTransform(transform);
            drawingContext.DrawGeometry(Brushes.Black, null, Direction == ListSortDirection.Ascending ? AscendingGeometry : DescendingGeometry);
            drawingContext.Pop();
        }
    }
}
