/*
 * Startup window asking for contributions. It shows a localized informative text, links to
 * donation and social pages, and ties its do-not-show check box to
 * ShowContributionsWindowOnStartup. The box is set from that setting on load and written back,
 * inverted, on closing, which changes the passed settings object in place.
 */
using System.ComponentModel;
using System.Windows;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Settings;
using Salamandra.Engine.Utils;
using Salamandra.Strings;

namespace Salamandra.Views
{
    public partial class ContributionsWindow : Window
    {
        private GeneralSettings generalSettings;

        public bool DoNotShow => DoNotShowCheckBox.IsChecked.Value;

        public ContributionsWindow(GeneralSettings generalSettings)
        {
            InitializeComponent();

            this.generalSettings = generalSettings;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var text = ViewsTexts.ContributionsWindow_InformativeText;
            
            // Literal backslash-n sequences in the resource text become real line breaks.
            text = text.Replace("\\n", "\n");

            InformativeText.Text = text;
            DoNotShowCheckBox.IsChecked = !generalSettings.ShowContributionsWindowOnStartup;
        }

        private void OpenFacebook_Click(object sender, RoutedEventArgs e)
        {
            ProcessUtils.OpenLinkOnBrowser("https://social.example/exampleapp");
        }

        private void OpenDonation_Click(object sender, RoutedEventArgs e)
        {
            // Only Brazilian Portuguese and English have a donation link; any other language opens
            // nothing.
            switch (generalSettings.ViewLanguage)
            {
                case ViewLanguage.pt_BR:
                    ProcessUtils.OpenLinkOnBrowser("https://code.example/project/blob/main/Lang/README.pt-BR.md#doa%C3%A7%C3%B5es");
                    break;
                case ViewLanguage.en:
                    ProcessUtils.OpenLinkOnBrowser("https://code.example/project#donations");
                    break;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            generalSettings.ShowContributionsWindowOnStartup = !DoNotShow;
        }

        private void OpenPayPal_Click(object sender, RoutedEventArgs e)
        {
            ProcessUtils.OpenLinkOnBrowser("https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=YOUR_BUTTON_ID");
        }

        private void OpenMercadoPago_Click(object sender, RoutedEventArgs e)
        {
            ProcessUtils.OpenLinkOnBrowser("https://pay.example/donate");
        }
    }
}
