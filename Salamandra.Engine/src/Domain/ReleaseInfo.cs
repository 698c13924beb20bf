namespace Salamandra.Engine.Domain
{
    /// <summary>
    /// A published release of the program: its name, change notes and download links.
    /// </summary>
    public class ReleaseInfo
    {
        public string Name { get; set; }
        public string Body { get; set; }
        public string DownloadUrl { get; set; }
        public string DownloadInstallUrl { get; set; }

        public ReleaseInfo()
        {
            Name = string.Empty;
            Body = string.Empty;
            DownloadUrl = string.Empty;
            DownloadInstallUrl = string.Empty;
        }
    }
}
