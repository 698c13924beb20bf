/*
 * Wraps a plain PasswordBox in a Decorator and keeps its text and the Password dependency property
 * in step both ways. Typing raises PasswordChanged, which writes the property while _updating is
 * set. The property's change callback then sees the flag and does not write the same text back
 * into the inner box, so the two never loop. A value set from a binding or from code goes the
 * other way, into the inner box.
 */
using System.Windows;
using System.Windows.Controls;

namespace Salamandra.Controls
{
    /// <summary>
    /// A PasswordBox whose Password is a bindable dependency property.
    /// </summary>
    public class BindablePasswordBox : Decorator
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register(nameof(Password), typeof(string), typeof(BindablePasswordBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordChanged));

        private readonly PasswordBox _passwordBox;
        /// <summary>
        /// True only while the inner box's text is being copied out, so that OnPasswordChanged
        /// skips the copy back.
        /// </summary>
        private bool _updating;

        public string Password
        {
            get => (string)GetValue(PasswordProperty);
            set => SetValue(PasswordProperty, value);
        }

        public BindablePasswordBox()
        {
            _passwordBox = new PasswordBox();
            _passwordBox.PasswordChanged += PasswordBox_PasswordChanged;
            Child = _passwordBox;
        }

        public void SetFocus()
        {
            _passwordBox.Focus();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _updating = true;
            Password = _passwordBox.Password;
            _updating = false;
        }

        private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (BindablePasswordBox)d;

            // A null value clears the inner box instead of failing.
            if (!box._updating)
                box._passwordBox.Password = e.NewValue as string ?? string.Empty;
        }
    }
}
