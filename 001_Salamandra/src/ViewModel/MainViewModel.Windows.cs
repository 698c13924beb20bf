using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Tracks;
using Salamandra.Strings;
using Salamandra.Views;
using Salamandra.Views.Dialogs;
using Salamandra.Windows.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Salamandra.ViewModel
{
    /// <summary>
    /// The openers of the windows that no other code opens, reached through the hotkeys.
    /// </summary>
    public partial class MainViewModel
    {
        partial void AddWindowOpenerKeyBindings(Dictionary<string, KeyBinding> bindings)
        {
            bindings.Add("Settings", new KeyBinding(new RelayCommand(p => OpenSettings()), Key.O, ModifierKeys.Control | ModifierKeys.Shift));
            bindings.Add("FileTypes", new KeyBinding(new RelayCommand(p => ShowDialog(new FileTypesWindow(new FileTypesViewModel(ApplicationSettings.FileTypeSettings)))), Key.T, ModifierKeys.Control | ModifierKeys.Shift));
            bindings.Add("SoundProcessing", new KeyBinding(new RelayCommand(p => ShowDialog(new SoundProcessingWindow(new SoundProcessingViewModel(ApplicationSettings, AllPlayers().Select(x => x.CompletePlayer.SoundEngine))))), Key.P, ModifierKeys.Control | ModifierKeys.Shift));
            bindings.Add("SweeperList", new KeyBinding(new RelayCommand(p => ShowDialog(new SweeperListWindow(new SweeperListViewModel(SweeperManager, ApplicationSettings, PreListenService)))), Key.W, ModifierKeys.Control | ModifierKeys.Shift));
            bindings.Add("CartwallGroups", new KeyBinding(new RelayCommand(p => ShowDialog(new CartwallGroupsListWindow(new CartwallGroupsListViewModel(CartwallManager, ApplicationSettings)))), Key.C, ModifierKeys.Control | ModifierKeys.Shift));
            bindings.Add("NewEvent", new KeyBinding(new RelayCommand(p => OpenEvent()), Key.E, ModifierKeys.Control | ModifierKeys.Shift));
            bindings.Add("ReplaceEventFile", new KeyBinding(new RelayCommand(p => OpenReplaceEventFile()), Key.R, ModifierKeys.Control | ModifierKeys.Shift));
            bindings.Add("AddWebTrack", new KeyBinding(new RelayCommand(p => OpenAddWebTrack()), Key.U, ModifierKeys.Control | ModifierKeys.Shift));
            bindings.Add("TrackListPreview", new KeyBinding(new RelayCommand(p => OpenTrackListPreview()), Key.L, ModifierKeys.Control | ModifierKeys.Shift));
            bindings.Add("PlaylistFont", new KeyBinding(new RelayCommand(p => OpenPlaylistFont()), Key.F, ModifierKeys.Control | ModifierKeys.Shift));
            bindings.Add("About", new KeyBinding(new RelayCommand(p => ShowDialog(new AboutWindow())), Key.F1, ModifierKeys.None));
            bindings.Add("Contributions", new KeyBinding(new RelayCommand(p => ShowDialog(new ContributionsWindow(ApplicationSettings.GeneralSettings))), Key.D, ModifierKeys.Control | ModifierKeys.Shift));
        }

        private static bool? ShowDialog(Window window)
        {
            window.Owner = Application.Current.MainWindow;
            return window.ShowDialog();
        }

        private void OpenSettings()
        {
            if (ShowDialog(new SettingsWindow(new SettingsViewModel(ApplicationSettings, SettingsLoader))) == true)
                RefreshSettings();
        }

        private void OpenEvent()
        {
            ShowDialog(new EventWindow(new EventViewModel(ScheduleManager.Events, ApplicationSettings.ScheduledEventSettings.EventsFilename)));
            ScheduleManager.Reload();
        }

        private void OpenReplaceEventFile()
        {
            var window = new ReplaceEventFileWindow();

            if (ShowDialog(window) == true)
                ScheduleManager.ReplaceEventsFile(window.OldPath, window.NewPath);
        }

        private void OpenAddWebTrack()
        {
            var window = new AddWebTrackWindow();

            if (ShowDialog(window) != true)
                return;

            var track = TrackBuilder.CreateAudioWebTrack(window.Url, window.Duration > TimeSpan.Zero ? window.Duration : null);

            if (!string.IsNullOrWhiteSpace(window.Description))
                track.ListFriendlyName = track.FriendlyName = window.Description;

            PlaylistManager.AddTracks(new List<BaseTrack>() { track });
        }

        /// <summary>
        /// Shows the entries of the selected rotation or sequential playlist track.
        /// </summary>
        private void OpenTrackListPreview()
        {
            if (PlayerViewModel.SelectedTrack is RotationTrack rotationTrack)
                new TrackListPreviewWindow(new TrackListPreviewViewModel(rotationTrack, TrackBuilder, MultiTrackManager)) { Owner = Application.Current.MainWindow }.Show();
        }

        private void OpenPlaylistFont()
        {
            var window = new FontPickerWindow(PlayerViewModel.GetPlaylistFont() ?? new FontInfo());

            if (ShowDialog(window) == true)
                PlayerViewModel.SetPlaylistFont(window.FontInfo);
        }

        partial void ShowNewRelease(ReleaseInfo releaseInfo)
        {
            ShowDialog(new UpdateChangelogWindow(releaseInfo));
        }
    }
}
