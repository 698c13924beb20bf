// Stand-in for Ookii.Dialogs.Wpf.VistaFolderBrowserDialog (the package is not served):
// the folder picker the program calls, over WPF's own Microsoft.Win32.OpenFolderDialog.
namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        public string SelectedPath { get; set; } = string.Empty;

        public bool? ShowDialog()
        {
            var dialog = new Microsoft.Win32.OpenFolderDialog();

            if (!string.IsNullOrEmpty(SelectedPath))
                dialog.InitialDirectory = SelectedPath;

            var result = dialog.ShowDialog();
            if (result == true)
                SelectedPath = dialog.FolderName;

            return result;
        }
    }
}
