using Salamandra.Services;

namespace Salamandra.ViewModel
{
    /// <summary>
    /// Pre-listen and voice-over players (in the build with PreListenService).
    /// </summary>
    public partial class MainViewModel
    {
        private PreListenService? preListenService;

        /// <summary>
        /// Made on first use: its windows need the running program.
        /// </summary>
        public PreListenService PreListenService => preListenService ??= new PreListenService(ApplicationSettings, FileTypeManager, MediaLibraryScanner, MultiTrackManager, TrackBuilder, SettingsService, DeviceManager);

        partial void ClosePreListenPlayers()
        {
            preListenService?.CloseAllPlayers();
        }
    }
}
