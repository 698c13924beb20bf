/*
 * Value is what counts; the text is only its view. UpdateText formats Value as hh:mm:ss in the
 * invariant culture, and CommitText parses the text back, falling back to DefaultValue. The
 * Up/Down keys, and the wheel only while the box has keyboard focus, first commit any typed text
 * and then step from the committed value, so an edit in progress is not lost. A step starts from
 * Value, else DefaultValue, else zero, and never goes below zero.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Salamandra.Controls
{
    /// <summary>
    /// A TimeSpan spinner shown as hh:mm:ss: typing sets it when focus leaves or Enter is
    /// pressed, the Up/Down keys and the mouse wheel add or remove a second. Empty or invalid
    /// text gives DefaultValue.
    /// </summary>
    public class ExtendedTimeSpanUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(TimeSpan?), typeof(ExtendedTimeSpanUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ExtendedTimeSpanUpDown)d).UpdateText()));

        public static readonly DependencyProperty DefaultValueProperty = DependencyProperty.Register(nameof(DefaultValue), typeof(TimeSpan?), typeof(ExtendedTimeSpanUpDown));

        public TimeSpan? Value
        {
            get => (TimeSpan?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public TimeSpan? DefaultValue
        {
            get => (TimeSpan?)GetValue(DefaultValueProperty);
            set => SetValue(DefaultValueProperty, value);
        }

        private void UpdateText()
        {
            Text = Value.HasValue ? Value.Value.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture) : string.Empty;
        }

        private void CommitText()
        {
            // TimeSpan.TryParse reads "1:30" as 1 hour 30 minutes, not 1 minute 30 seconds. A
            // negative result such as "-0:05", or empty text, gives DefaultValue, which leaves
            // Value null when DefaultValue is null.
            Value = TimeSpan.TryParse(Text, CultureInfo.InvariantCulture, out TimeSpan value) && value >= TimeSpan.Zero ? value : DefaultValue;
            UpdateText();
        }

        private void Step(int seconds)
        {
            // With no Value and no DefaultValue, Down computes -1 s, which is clamped to zero. Up
            // from 00:59:59 gives 01:00:00.
            TimeSpan value = (Value ?? DefaultValue ?? TimeSpan.Zero) + TimeSpan.FromSeconds(seconds);
            Value = value < TimeSpan.Zero ? TimeSpan.Zero : value;
            // Selecting all after a step lets the next typed text replace the whole value.
            SelectAll();
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            CommitText();
            base.OnLostKeyboardFocus(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Up and Down are marked handled after stepping; Enter only commits and is left
                // unhandled.
                case Key.Up: CommitText(); Step(1); e.Handled = true; break;
                case Key.Down: CommitText(); Step(-1); e.Handled = true; break;
                case Key.Enter: CommitText(); break;
            }

            base.OnPreviewKeyDown(e);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // Without keyboard focus the wheel changes nothing and is left unhandled for the base
            // handling.
            if (IsKeyboardFocusWithin)
            {
                CommitText();
                Step(e.Delta > 0 ? 1 : -1);
                e.Handled = true;
            }

            base.OnMouseWheel(e);
        }
    }
}
