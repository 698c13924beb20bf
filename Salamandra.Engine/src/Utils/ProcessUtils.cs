using System.Diagnostics;

namespace Salamandra.Engine.Utils
{
    public static class ProcessUtils
    {
        /// <summary>
        /// Opens the link with the system's default browser. A blank link does nothing.
        /// </summary>
        public static void OpenLinkOnBrowser(string? url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }

            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
