/*
 * General program options, each given its default in the constructor: the contributions window
 * shows at startup, the view is in English, there are no recent files, no default playlist is
 * opened, the friendly-name pattern is off, and the announcement folders are empty.
 */
using Salamandra.Engine.Domain.Enums;

namespace Salamandra.Engine.Domain.Settings
{
    public class GeneralSettings
    {
        public bool ShowContributionsWindowOnStartup { get; set; }
        public ViewLanguage ViewLanguage { get; set; }
        /// <summary>
        /// Starts empty; each entry pairs a file with the time it was last opened.
        /// </summary>
        public List<RecentFileInfo> RecentFiles { get; set; }

        public bool OpenDefaultPlaylistOnStartup { get; set; }
        /// <summary>
        /// The playlist opened when OpenDefaultPlaylistOnStartup is on; empty until one is chosen.
        /// </summary>
        public string DefaultPlaylist { get; set; }

        /// <summary>
        /// Track names from the tags by the pattern (TrackBuilder.TagsAsFriendlyName/TagsPattern).
        /// </summary>
        public bool EnableFriendlyNamePattern { get; set; }
        public string FriendlyNamePattern { get; set; }

        /// <summary>
        /// Clip folders of the time, temperature and humidity announcements.
        /// </summary>
        public string TimeAnnouncementFilesPath { get; set; }
        public string TemperatureAnnouncementFilesPath { get; set; }
        public string HumidityAnnouncementFilesPath { get; set; }

        public GeneralSettings()
        {
            ShowContributionsWindowOnStartup = true;
            ViewLanguage = ViewLanguage.English;
            RecentFiles = new List<RecentFileInfo>();
            OpenDefaultPlaylistOnStartup = false;
            DefaultPlaylist = string.Empty;
            EnableFriendlyNamePattern = false;
            // The default pattern is the artist token, a dash and the title token.
            FriendlyNamePattern = "%artist% - %title%";
            TimeAnnouncementFilesPath = string.Empty;
            TemperatureAnnouncementFilesPath = string.Empty;
            HumidityAnnouncementFilesPath = string.Empty;
        }
    }
}
