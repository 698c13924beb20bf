/*
 * Dialog that asks for an old and a new file path, each typed in or picked with a file browser,
 * and returns true only when both are filled. The caller reads OldPath and NewPath afterwards.
 * Only blank input is rejected; the paths are not checked against the file system.
 */
using Microsoft.Win32;
using System;
using System.Windows;

namespace Salamandra.Views
{
    public partial class ReplaceEventFileWindow : Window
    {
        public string OldPath
        {
            get { return OldPathTextBox.Text; }
        }

        public string NewPath
        {
            get { return NewPathTextBox.Text; }
        }

        public ReplaceEventFileWindow()
        {
            InitializeComponent();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            OldPathTextBox.SelectAll();
            OldPathTextBox.Focus();
        }

        private void OldPathOpenDialog_Click(object sender, RoutedEventArgs e)
        {
            // The path box changes only when the browser returns true, so cancelling keeps the
            // typed text.
            OpenFileDialog browseFileDialog = new OpenFileDialog
            {
                Filter = "Todos os arquivos(*.*)|*.*"
            };

            if (browseFileDialog.ShowDialog() == true)
                OldPathTextBox.Text = browseFileDialog.FileName;
        }

        private void NewPathOpenDialog_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog browseFileDialog = new OpenFileDialog
            {
                Filter = "Todos os arquivos(*.*)|*.*"
            };

            if (browseFileDialog.ShowDialog() == true)
                NewPathTextBox.Text = browseFileDialog.FileName;
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // The old path is checked first, so the warning and focus go to the first blank field.
            if (string.IsNullOrWhiteSpace(OldPath))
            {
                MessageBox.Show(Strings.ViewsTexts.ReplaceEventFileWindow_Validation_OldPath, Title,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                OldPathTextBox.Focus();
                return;
            }

            if (string.IsNullOrWhiteSpace(NewPath))
            {
                MessageBox.Show(Strings.ViewsTexts.ReplaceEventFileWindow_Validation_NewPath, Title,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                NewPathTextBox.Focus();
                return;
            }

            // Setting DialogResult closes the window and makes ShowDialog return true.
            DialogResult = true;
        }
    }
}
