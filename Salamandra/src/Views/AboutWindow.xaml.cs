/*
 * Code-behind for the about dialog. It binds a new view model as its data context, tells the view
 * model to load once the window has loaded, and opens each clicked hyperlink in the browser.
 */
using System.Windows;
using Salamandra.Engine.Utils;
using Salamandra.ViewModel;

namespace Salamandra.Views
{
    public partial class AboutWindow : Window
    {
        private AboutWindowViewModel aboutWindowViewModel;

        public AboutWindow()
        {
            InitializeComponent();
            aboutWindowViewModel = new AboutWindowViewModel();
            DataContext = aboutWindowViewModel;
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            ProcessUtils.OpenLinkOnBrowser(e.Uri.ToString());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            aboutWindowViewModel.Loading();
        }
    }
}
