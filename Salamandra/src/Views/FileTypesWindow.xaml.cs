/*
 * A dialog for editing file types, bound to a FileTypesViewModel. The view model is given a
 * callback that focuses the type-name box and selects its text. Confirming closes the dialog with
 * a true result only if the view model validates.
 */
using System.Windows;
using Salamandra.ViewModel;

namespace Salamandra.Views
{
    public partial class FileTypesWindow : Window
    {
        private FileTypesViewModel _fileTypesViewModel;

        public FileTypesWindow(FileTypesViewModel fileTypesViewModel)
        {
            InitializeComponent();

            _fileTypesViewModel = fileTypesViewModel;
            _fileTypesViewModel.FocusOnTypeName = FocusOnTypeNameHandler;
            
            DataContext = _fileTypesViewModel;
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // If validation fails, DialogResult stays unset, so the dialog stays open for the user
            // to correct the input.
            if (_fileTypesViewModel.Validate())
            {
                DialogResult = true;
            }
        }

        public override string ToString()
        {
            return Title;
        }

        private void FocusOnTypeNameHandler()
        {
            FileTypeNameTextBox.Focus();
            // https://stackoverflow.com/a/2668047
            FileTypeNameTextBox.SelectAll();
        }
    }
}
