using Salamandra.Services;
using Salamandra.Views;
using Salamandra.Windows.Commands;
using System.Collections.Generic;
using System.Windows.Input;

namespace Salamandra.ViewModel
{
    /// <summary>
    /// Pre-listen and voice-over players, the sweeper list and the cartwall.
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

        /// <summary>
        /// Pre-listen of the selected track, the sweeper list and cartwall windows, and Ctrl+1 to
        /// Ctrl+9 and Ctrl+0 for the first ten carts of the current group.
        /// </summary>
        partial void AddVoiceOverKeyBindings(Dictionary<string, KeyBinding> bindings)
        {
            bindings.Add("PreListen", new KeyBinding(PreListenSelectedTrackCommand, Key.P, ModifierKeys.Control));
            bindings.Add("SweeperList", new KeyBinding(new RelayCommand(p => { if (CheckPassword("SweeperList")) ShowDialog(new SweeperListWindow(new SweeperListViewModel(SweeperManager, ApplicationSettings, PreListenService))); }), Key.W, ModifierKeys.Control | ModifierKeys.Shift));
            bindings.Add("CartwallGroups", new KeyBinding(new RelayCommand(p => { if (CheckPassword("CartwallSettings")) ShowDialog(new CartwallGroupsListWindow(new CartwallGroupsListViewModel(CartwallManager, ApplicationSettings))); }), Key.C, ModifierKeys.Control | ModifierKeys.Shift));

            for (int i = 0; i < 10; i++)
                bindings.Add($"Cart{i + 1}", new KeyBinding(PlayCartwallAudioCommand, i < 9 ? Key.D1 + i : Key.D0, ModifierKeys.Control) { CommandParameter = i });
        }
    }
}
