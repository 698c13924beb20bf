using Salamandra.Engine.Domain.Enums;

namespace Salamandra.Engine.Domain.Settings
{
    public class GeneralSettings
    {
        public bool ShowContributionsWindowOnStartup { get; set; }
        public ViewLanguage ViewLanguage { get; set; }
        public List<RecentFileInfo> RecentFiles { get; set; }

        public GeneralSettings()
        {
            ShowContributionsWindowOnStartup = true;
            ViewLanguage = ViewLanguage.English;
            RecentFiles = new List<RecentFileInfo>();
        }
    }
}
