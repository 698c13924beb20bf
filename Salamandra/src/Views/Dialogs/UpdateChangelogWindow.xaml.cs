/*
 * Dialog that shows a release's name and changelog, and on confirm opens that release's download
 * link in the browser; the constructor keeps the release for the button handler to read.
 */
using System.Windows;
using Salamandra.Engine.Domain;
using Salamandra.Engine.Extensions;
using Salamandra.Engine.Services;
using Salamandra.Engine.Utils;
using Salamandra.Strings;

namespace Salamandra.Views.Dialogs;

public partial class UpdateChangelogWindow
{
    /// <summary>
    /// Kept after construction so ConfirmButton_Click can pick a download URL.
    /// </summary>
    private ReleaseInfo _releaseInfo;

    public UpdateChangelogWindow(ReleaseInfo releaseInfo)
    {
        InitializeComponent();
        _releaseInfo = releaseInfo;

        ChangelogText.Text = releaseInfo.Body;
        // Appends a {0} placeholder to the localized sentence and passes the release name to
        // PlaceholderFormat for it.
        UpdateChangesTextBlock.Text = (ViewsTexts.UpdateChangelogWindow_TextBlock_ThereIsNewUpdate + " {0}").PlaceholderFormat(releaseInfo.Name);
    }

    /// <summary>
    /// InstallMode picks the installer link; otherwise the portable download link opens. The window
    /// stays open either way.
    /// </summary>
    private void ConfirmButton_Click(object sender, RoutedEventArgs e)
    {
        if (ApplicationManager.Instance.InstallMode)
        {
            ProcessUtils.OpenLinkOnBrowser(_releaseInfo.DownloadInstallUrl);
        }
        else
        {
            ProcessUtils.OpenLinkOnBrowser(_releaseInfo.DownloadUrl);
        }
    }

    /// <summary>
    /// Closes without opening any link.
    /// </summary>
    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        this.Close();
    }
}
