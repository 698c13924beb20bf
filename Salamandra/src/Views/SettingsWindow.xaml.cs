/*
 * Binds the settings view model as the data context and asks it to load when the window appears.
 * Confirming closes the window with a positive result only if the view model's validation passes;
 * any other close goes through without validation.
 */
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Salamandra.ViewModel;

namespace Salamandra.Views
{
    /// <summary>
    /// Interaction logic for SettingsWindow
    /// </summary>
    public partial class SettingsWindow : Window
    {
        private SettingsViewModel settingsViewModel;

        public SettingsWindow(SettingsViewModel settingsViewModel)
        {
            InitializeComponent();

            this.settingsViewModel = settingsViewModel;
            DataContext = this.settingsViewModel;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            settingsViewModel.Loading();
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
        
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (DialogResult != true)
                return;
            
            // A failed validation keeps the window open so the user can correct the values.
            e.Cancel = !settingsViewModel.Validate();
        }
    }
}
