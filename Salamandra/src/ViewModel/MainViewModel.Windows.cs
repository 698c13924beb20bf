/*
 * Opens the program's dialogs from hotkeys and from the update check. Each opener builds a window
 * and its view model, shows it modally over the main window through ShowDialog, and acts on the
 * result only when the dialog returns true. Settings, file types and sound processing first pass
 * CheckPassword, which reads the security settings and asks through AskPassword. ShowWarning,
 * AskPassword and AskPlaylistFilename are settable delegates, so code that must not show a window
 * can swap them out. AddWindowOpenerKeyBindings adds its entries to the hotkey table that
 * CreateKeyBindings builds.
 */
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
        /// <summary>
        /// Shows a message; replaced where no window may be shown.
        /// </summary>
        public Action<string> ShowWarning { get; set; } = text => MessageBox.Show(text, ViewsTexts.Misc_ApplicationTitle, MessageBoxButton.OK, MessageBoxImage.Warning);

        /// <summary>
        /// Asks for the security password (null when cancelled); replaced where no window may be shown.
        /// </summary>
        public Func<string?> AskPassword { get; set; } = () => { var window = new InputPasswordWindow(); return ShowDialog(window) == true ? window.Password : null; };

        /// <summary>
        /// Asks for the .lst file the playlist is saved as (null when cancelled); replaced where no
        /// window may be shown.
        /// </summary>
        public Func<string?> AskPlaylistFilename { get; set; } = () =>
        {
            // The filter joins the two resource texts with a pipe. DefaultExt puts .lst on a name
            // typed without an extension.
            var dialog = new Microsoft.Win32.SaveFileDialog { Filter = $"{ViewsTexts.FileFormats_Playlist}|{ViewsTexts.FileFormats_All}", DefaultExt = ".lst" };
            // ShowDialog returns a nullable bool, and only true yields the name. Closing the
            // dialog gives null, and SavePlaylist then stops without saving.
            return dialog.ShowDialog(Application.Current.MainWindow) == true ? dialog.FileName : null;
        };

        /// <summary>
        /// Called from CreateKeyBindings after the player keys and before the voice-over keys.
        /// Dictionary.Add throws on a name that is already present, so every name here must differ
        /// from those in the other two sets.
        /// </summary>
        partial void AddWindowOpenerKeyBindings(Dictionary<string, KeyBinding> bindings)
        {
            // Ctrl+Shift+O for the settings; the password check happens inside OpenSettings.
            bindings.Add("Settings", new KeyBinding(new RelayCommand(p => OpenSettings()), Key.O, ModifierKeys.Control | ModifierKeys.Shift));
            // The file types window is gated by the "FileTypes" action. Nothing is applied
            // afterwards, whatever the dialog returns.
            bindings.Add("FileTypes", new KeyBinding(new RelayCommand(p => { if (CheckPassword("FileTypes")) ShowDialog(new FileTypesWindow(new FileTypesViewModel(ApplicationSettings.FileTypeSettings))); }), Key.T, ModifierKeys.Control | ModifierKeys.Shift));
            bindings.Add("SoundProcessing", new KeyBinding(new RelayCommand(p => OpenSoundProcessing()), Key.P, ModifierKeys.Control | ModifierKeys.Shift));
            bindings.Add("NewEvent", new KeyBinding(new RelayCommand(p => OpenEvent()), Key.E, ModifierKeys.Control | ModifierKeys.Shift));
            bindings.Add("ReplaceEventFile", new KeyBinding(new RelayCommand(p => OpenReplaceEventFile()), Key.R, ModifierKeys.Control | ModifierKeys.Shift));
            bindings.Add("AddWebTrack", new KeyBinding(new RelayCommand(p => OpenAddWebTrack()), Key.U, ModifierKeys.Control | ModifierKeys.Shift));
            bindings.Add("TrackListPreview", new KeyBinding(new RelayCommand(p => OpenTrackListPreview()), Key.L, ModifierKeys.Control | ModifierKeys.Shift));
            bindings.Add("PlaylistFont", new KeyBinding(new RelayCommand(p => OpenPlaylistFont()), Key.F, ModifierKeys.Control | ModifierKeys.Shift));
            // F1 is the only key in this set without a modifier.
            bindings.Add("About", new KeyBinding(new RelayCommand(p => ShowDialog(new AboutWindow())), Key.F1, ModifierKeys.None));
            bindings.Add("Contributions", new KeyBinding(new RelayCommand(p => ShowDialog(new ContributionsWindow(ApplicationSettings.GeneralSettings))), Key.D, ModifierKeys.Control | ModifierKeys.Shift));
        }

        /// <summary>
        /// This is static so that the AskPassword property initializer, which cannot reach instance
        /// members, can use it.
        /// </summary>
        private static bool? ShowDialog(Window window)
        {
            // Owning the dialog keeps it above the main window.
            window.Owner = Application.Current.MainWindow;
            // Blocks until the window closes and returns its DialogResult: null or false when it
            // is closed without confirming.
            return window.ShowDialog();
        }

        /// <summary>
        /// While security is enabled, an action ticked in the Security tab (SecurityViewModel's
        /// keys) needs the password: false, and its window stays closed, when it is cancelled or wrong.
        /// </summary>
        public bool CheckPassword(string action)
        {
            var securitySettings = ApplicationSettings.SecuritySettings;

            // With security off, or with this action not ticked, the action runs without a prompt.
            if (!securitySettings.EnableSecurity || !securitySettings.Actions.Contains(action))
                return true;

            // Null here means the prompt was cancelled.
            string? password = AskPassword();

            // Only a typed and wrong password shows the warning; cancelling passes silently.
            if (password != null && password != securitySettings.Password)
                ShowWarning(ViewsTexts.Misc_WrongPassword);

            // Uses ordinal, case-sensitive string equality: "Secret" does not match "secret".
            return password == securitySettings.Password;
        }

        private void OpenSettings()
        {
            if (!CheckPassword("Settings"))
                return;

            // Only a confirmed dialog pushes the edited settings to the services and players
            // through RefreshSettings.
            if (ShowDialog(new SettingsWindow(new SettingsViewModel(ApplicationSettings, SettingsLoader))) == true)
                RefreshSettings();
        }

        private void OpenSoundProcessing()
        {
            if (!CheckPassword("SoundProcessing"))
                return;

            // Hands over the sound engine of the main player followed by the engine of each open
            // auxiliary player, in opening order.
            var viewModel = new SoundProcessingViewModel(ApplicationSettings, new[] { PlayerViewModel }.Concat(AuxPlayers).Select(x => x.CompletePlayer.SoundEngine));

            // Apply runs only on a confirmed dialog, so a cancelled window leaves the engines
            // untouched.
            if (ShowDialog(new SoundProcessingWindow(viewModel)) == true)
                viewModel.Apply();
        }

        private void OpenEvent()
        {
            // The view model saves the events file; the schedule then lists the events again.
            if (ShowDialog(new EventWindow(new EventViewModel(ScheduleManager.Events, EventsFilename))) == true)
                ScheduleManager.SetEvents(ScheduleManager.Events);
        }

        private void OpenReplaceEventFile()
        {
            var window = new ReplaceEventFileWindow();
            // The title format receives the number of scheduled events.
            window.Title = string.Format(ViewsTexts.ReplaceEventFileWindow_WindowTitle, ScheduleManager.Events.Count);

            // The && stops early, so a cancelled dialog never calls ReplaceEventFile. Its returned
            // count must be above zero before anything is written. For example, a path used by no
            // event gives 0, and the events file is left as it is.
            if (ShowDialog(window) == true && EventViewModel.ReplaceEventFile(ScheduleManager.Events, window.OldPath, window.NewPath) > 0)
            {
                // Saves first, then hands the same list back to the schedule so it lists the
                // events again.
                ScheduleManager.SaveEvents(EventsFilename);
                ScheduleManager.SetEvents(ScheduleManager.Events);
            }
        }

        private void OpenAddWebTrack()
        {
            var window = new AddWebTrackWindow();

            if (ShowDialog(window) != true)
                return;

            // A duration of zero or less is passed as null. For example, 00:00:00 gives null
            // rather than a zero-length track.
            var track = TrackBuilder.CreateAudioWebTrack(window.Url, window.Duration > TimeSpan.Zero ? window.Duration : null);

            // A blank description keeps the names that CreateAudioWebTrack gave; otherwise it sets
            // both the list name and the friendly name.
            if (!string.IsNullOrWhiteSpace(window.Description))
                track.ListFriendlyName = track.FriendlyName = window.Description;

            PlaylistManager.AddTracks(new List<BaseTrack>() { track });
        }

        /// <summary>
        /// Shows the entries of the selected rotation or sequential playlist track.
        /// </summary>
        private void OpenTrackListPreview()
        {
            // Shown without ShowDialog, so the main window stays usable. A selection of any other
            // type does nothing.
            if (PlayerViewModel.SelectedTrack is RotationTrack rotationTrack)
                new TrackListPreviewWindow(new TrackListPreviewViewModel(rotationTrack, TrackBuilder, MultiTrackManager)) { Owner = Application.Current.MainWindow }.Show();
        }

        private void OpenPlaylistFont()
        {
            // Starts from a new FontInfo when the playlist has no font of its own.
            var window = new FontPickerWindow(PlayerViewModel.GetPlaylistFont() ?? new FontInfo());

            if (ShowDialog(window) == true)
            {
                // Stored in the settings, which Loading reads on the next start, and also applied
                // to the playlist at once.
                ApplicationSettings.VisualSettings.PlaylistFont = window.FontInfo;
                PlayerViewModel.SetPlaylistFont(window.FontInfo);
            }
        }

        partial void ShowNewRelease(ReleaseInfo releaseInfo)
        {
            // Reached from CheckForUpdates once IsNewerVersion is true.
            ShowDialog(new UpdateChangelogWindow(releaseInfo));
        }
    }
}
