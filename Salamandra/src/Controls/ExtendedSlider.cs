using System.Windows.Controls;
using System.Windows.Input;

namespace Salamandra.Controls
{
    /// <summary>
    /// A Slider for seeking and volume: a click moves the thumb to the point and the mouse wheel
    /// moves it by a small change.
    /// </summary>
    public class ExtendedSlider : Slider
    {
        public ExtendedSlider()
        {
            IsMoveToPointEnabled = true;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // A current value, not a local one: a binding (a seek bar's to the position) stays in force.
            SetCurrentValue(ValueProperty, Value + (e.Delta > 0 ? SmallChange : -SmallChange));
            e.Handled = true;
        }
    }
}
