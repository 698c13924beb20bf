/*
 * Keeps a TextBox's text and a nullable DateTime in step. Any change to Value or FormatString
 * rewrites the text through UpdateText. Typed text is parsed back only by CommitText, which runs
 * when keyboard focus leaves or Enter is pressed. CommitText always ends by rewriting the text
 * from Value, so an entry that does not parse snaps back to the last good date.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Salamandra.Controls
{
    /// <summary>
    /// A date and time box shown with FormatString (a .NET custom format, e.g. "dd/MM HH:mm"):
    /// typing sets Value when focus leaves or Enter is pressed, text that does not fit the
    /// format keeps the previous Value.
    /// </summary>
    public class ExtendedDateTimePicker : TextBox
    {
        /// <summary>
        /// Bound two-way by default, so a committed date is pushed to the binding source and a
        /// change from the source reformats the text.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(DateTime?), typeof(ExtendedDateTimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ExtendedDateTimePicker)d).UpdateText()));

        /// <summary>
        /// Defaults to "g", the culture's short date with short time. A new format reformats the
        /// current value at once.
        /// </summary>
        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register(nameof(FormatString), typeof(string), typeof(ExtendedDateTimePicker),
            new PropertyMetadata("g", (d, e) => ((ExtendedDateTimePicker)d).UpdateText()));

        public DateTime? Value
        {
            get => (DateTime?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public string FormatString
        {
            get => (string)GetValue(FormatStringProperty);
            set => SetValue(FormatStringProperty, value);
        }

        private void UpdateText()
        {
            Text = Value.HasValue ? Value.Value.ToString(FormatString, CultureInfo.CurrentCulture) : string.Empty;
        }

        private void CommitText()
        {
            // Parses with the same format and culture the text is shown with, so text written by
            // UpdateText reads back to the same value. With "dd/MM HH:mm", text in another order
            // such as "14:30 05/03" fails and leaves Value unchanged.
            if (DateTime.TryParseExact(Text, FormatString, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out DateTime value))
                Value = value;

            UpdateText();
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            CommitText();
            base.OnLostKeyboardFocus(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Enter commits but is not marked handled, so the key still goes on to the base
            // handling.
            if (e.Key == Key.Enter)
                CommitText();

            base.OnPreviewKeyDown(e);
        }
    }
}
