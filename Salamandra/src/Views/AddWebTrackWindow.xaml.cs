/*
 * Dialog that collects a web track's URL, an optional duration and a description, which the caller
 * reads through the three properties once the dialog returns true. The constructor pre-fills the
 * fields, and confirming checks that the URL is not blank and the duration is not negative before
 * closing. The URL focus handlers work as a set: while the URL is being edited, a description that
 * still equals the URL seen at focus gain is kept in step with the new URL.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Salamandra.Views
{
    public partial class AddWebTrackWindow : Window
    {
        private string _oldUrl = string.Empty;
        private bool _textChanged;

        public string Url
        {
            get { return UrlTextBox.Text; }
        }

        public TimeSpan Duration
        {
            // An empty duration control reads as zero rather than null.
            get { return DurationSpan.Value.HasValue ? DurationSpan.Value.Value : TimeSpan.Zero; }
        }

        public string Description
        {
            get { return DescriptionTextBox.Text; }
        }

        public AddWebTrackWindow(string url = "", string description = "", TimeSpan? duration = null)
        {
            InitializeComponent();

            // The zero default goes in before the optional duration, so a null argument leaves a
            // zero duration.
            DurationSpan.Value = DurationSpan.DefaultValue = TimeSpan.Zero;
            UrlTextBox.Text = url;
            DescriptionTextBox.Text = description;
            if (duration != null)
                DurationSpan.Value = duration;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            UrlTextBox.SelectAll();
            UrlTextBox.Focus();
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(Url))
            {
                MessageBox.Show(Strings.ViewsTexts.AddWebTrackWindow_Validation_Url, Title,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                UrlTextBox.Focus();
                return;
            }

            if (Duration < TimeSpan.Zero)
            {
                MessageBox.Show(Strings.ViewsTexts.AddWebTrackWindow_Validation_Duration, Title,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                DurationSpan.Focus();
                return;
            }

            // Filling in the URL here makes the Description property return the URL after the
            // dialog closes.
            if (string.IsNullOrWhiteSpace(Description))
                DescriptionTextBox.Text = Url;

            DialogResult = true;
        }

        private void UrlTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            _textChanged = false;
            // Snapshot of the URL at focus gain, compared against the description in LostFocus.
            _oldUrl = UrlTextBox.Text;
        }
        
        private void UrlTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            _textChanged = true;
        }

        private void UrlTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!_textChanged)
                return;
            
            // Example: URL "a" and description "a", user types "b", description becomes "b"; a
            // description the user changed is left alone.
            if (DescriptionTextBox.Text == _oldUrl)
                DescriptionTextBox.Text = UrlTextBox.Text;
        }
    }
}
