/*
 * Drives the settings dialogs' view models without a window. Each test builds a view model over
 * new settings objects, changes properties or runs commands as the view would, and asserts on
 * Validate's result, the warnings collected in _warnings, focus callbacks, and what lands in the
 * settings object or on disk. Loading comes before any edits, and in the failing cases checked,
 * validation leaves settings and files as they were. Settings, events, playlist and WAV files go
 * into a per-test temp folder that Dispose deletes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Salamandra.Audio.Services;
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Events;
using Salamandra.Engine.Domain.Settings;
using Salamandra.Engine.Domain.Tracks;
using Salamandra.Engine.Services;
using Salamandra.Engine.Services.Loaders;
using Salamandra.Engine.Services.Playlists;
using Salamandra.ViewModel;
using Xunit;

namespace Salamandra.Tests.Dialogs
{
    public class DialogViewModelTests : System.IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("dialogs").FullName;
        /// <summary>
        /// Receives every ShowWarning message so tests can count them.
        /// </summary>
        private readonly List<string> _warnings = new List<string>();

        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>
        /// A one-second WAV (10 tenths) written by the shared test helper.
        /// </summary>
        private string WriteWav(string name) => Services.ServicesTestFiles.WriteWav(_folder, name, tenthsOfSecond: 10);

        private SettingsViewModel NewSettingsViewModel(ApplicationSettings settings, out SettingsLoader<ApplicationSettings> loader)
        {
            // The loader writes Settings.salamandra inside the temp folder, so saved settings can
            // be read back.
            loader = new SettingsLoader<ApplicationSettings>(_folder, "Settings.salamandra");
            var viewModel = new SettingsViewModel(settings, loader) { ShowWarning = _warnings.Add };
            // Loading is called before any property is changed, as the window would do.
            viewModel.Loading();
            return viewModel;
        }

        [Fact]
        public void Settings_ValidValuesAreAppliedAndSaved()
        {
            var settings = new ApplicationSettings();
            var viewModel = NewSettingsViewModel(settings, out var loader);
            viewModel.TimeFilesPath = _folder;
            viewModel.Language = ViewLanguage.Spanish;
            viewModel.EnableNowPlayingFile = true;
            viewModel.NowPlayingOutputFile = Path.Combine(_folder, "np.txt");
            viewModel.NowPlayingFileEncoding = TextFileEncoding.Utf8;

            // A successful Validate both applies and saves. Language and path are read back from
            // the file, and the encoding shows up on the settings object that was passed in.
            Assert.True(viewModel.Validate());
            Assert.Empty(_warnings);
            var saved = loader.LoadSettings();
            Assert.Equal(ViewLanguage.Spanish, saved.GeneralSettings.ViewLanguage);
            Assert.Equal(_folder, saved.GeneralSettings.TimeAnnouncementFilesPath);
            Assert.Equal(TextFileEncoding.Utf8, settings.NowPlayingSettings.OutputFileEncoding);
        }

        [Fact]
        public void Settings_MissingFolderKeepsWindowOpenAndSettingsUnchanged()
        {
            var settings = new ApplicationSettings();
            var viewModel = NewSettingsViewModel(settings, out var loader);
            // A folder that does not exist, set as the humidity announcement path.
            viewModel.HumidityFilesPath = Path.Combine(_folder, "missing");

            // Validation fails with one warning, the settings keep their empty default, and no
            // settings file is written.
            Assert.False(viewModel.Validate());
            Assert.Single(_warnings);
            Assert.Equal(string.Empty, settings.GeneralSettings.HumidityAnnouncementFilesPath);
            Assert.False(File.Exists(loader.FilePath));
        }

        [Fact]
        public void Security_PasswordNeedsConfirmationThenIsKept()
        {
            var securitySettings = new SecuritySettings();
            var viewModel = new SecurityViewModel(securitySettings) { ShowWarning = _warnings.Add };
            viewModel.Loading();
            viewModel.EnableSecurity = true;
            // Ticks the first action. ConfirmPassword differs by one letter, so validation fails
            // until the two match.
            viewModel.Actions[0].IsSelected = true;
            viewModel.NewPassword = "secret";
            viewModel.ConfirmPassword = "secre";

            Assert.False(viewModel.Validate());
            viewModel.ConfirmPassword = "secret";
            Assert.True(viewModel.Validate());
            // Apply stores the new password in SecuritySettings.
            viewModel.Apply();
            Assert.Equal("secret", securitySettings.Password);

            // Once set, a change needs the current password, and the view is asked for the focus.
            bool focused = false;
            viewModel.FocusPasswordInput += () => focused = true;
            viewModel.Loading();
            // Turning security off fails until CurrentPassword matches. After Apply the stored
            // password is empty.
            viewModel.EnableSecurity = false;
            Assert.False(viewModel.Validate());
            Assert.True(focused);
            viewModel.CurrentPassword = "secret";
            Assert.True(viewModel.Validate());
            viewModel.Apply();
            Assert.Equal(string.Empty, securitySettings.Password);
        }

        [Fact]
        public void FileTypes_EmptyNameIsRefusedAndFocused_ValidEditIsKept()
        {
            var fileTypeSettings = new FileTypeSettings();
            bool focused = false;
            var viewModel = new FileTypesViewModel(fileTypeSettings) { ShowWarning = _warnings.Add, FocusOnTypeName = () => focused = true };
            // NewTypeCommand adds a file type and selects it. Only the identifier is then filled
            // in, and the name is left empty.
            viewModel.NewTypeCommand.Execute(null);
            var fileType = viewModel.SelectedFileType!;
            fileType.Identifier = "JINGLE";
            // Reset so the flag reflects only the failed Validate below.
            focused = false;

            Assert.False(viewModel.Validate());
            Assert.True(focused);
            // The invalid type stays selected, and nothing is written to the settings yet.
            Assert.Same(fileType, viewModel.SelectedFileType);
            Assert.Empty(fileTypeSettings.FileTypes);

            fileType.Name = "Jingles";
            Assert.True(viewModel.Validate());
            // Once the type has a name, validation copies the single type into FileTypeSettings.
            Assert.Equal("Jingles", Assert.Single(fileTypeSettings.FileTypes).Name);
        }

        [Fact]
        public void SoundProcessing_AppliesMixingToSettingsAndEngines()
        {
            var settings = new ApplicationSettings();
            var engine = new SoundEngine();
            // Engines are passed as a sequence, and Apply pushes the mixing settings to the one
            // given here.
            var viewModel = new SoundProcessingViewModel(settings, new[] { engine });
            viewModel.MixingSettings.EnableOverlap = true;
            viewModel.MixingSettings.OverlapSeconds = 3;
            // A negative fade length is expected to be stored as 0 after Apply.
            viewModel.MixingSettings.FadeOutSeconds = -2;

            viewModel.Apply();

            Assert.Equal(3, settings.MixingSettings.OverlapSeconds);
            Assert.Equal(0, settings.MixingSettings.FadeOutSeconds);
            Assert.True(engine.SoundMixingInfo.EnableOverlap);
            Assert.Equal(3, engine.SoundMixingInfo.OverlapSeconds);
        }

        [Fact]
        public void Event_NewEventIsSavedToEventsFile_EmptyFileIsRefused()
        {
            string eventsFile = Path.Combine(_folder, "events.json");
            var events = new List<ScheduledEvent>();
            var viewModel = new EventViewModel(events, eventsFile) { ShowWarning = _warnings.Add };
            bool? closed = null;
            viewModel.CloseWindow += result => closed = result;
            viewModel.Loading();

            // Validating with no file chosen keeps the window open (closed stays null), raises one
            // warning and writes no events file.
            viewModel.ValidateAndCloseCommand.Execute(null);
            Assert.Null(closed);
            Assert.Single(_warnings);
            Assert.False(File.Exists(eventsFile));

            viewModel.ScheduledEvent.Filename = WriteWav("news.wav");
            // With a real file, the command closes with true and writes the event list as JSON.
            viewModel.ValidateAndCloseCommand.Execute(null);
            Assert.True(closed);
            var saved = Assert.Single(new EventsJsonLoader().Load(eventsFile));
            // The first saved event gets Id 1 and keeps the chosen starting time.
            Assert.Equal(1, saved.Id);
            Assert.Equal(viewModel.ScheduledEvent.StartingDateTime, saved.StartingDateTime);

            // The upper-cased name still matches, and the call returns how many events were
            // changed.
            Assert.Equal(1, EventViewModel.ReplaceEventFile(events, saved.Filename.ToUpperInvariant(), "other.wav"));
            Assert.Equal("other.wav", events[0].Filename);
        }

        [Fact]
        public void Event_DateFormatFollowsAnyYearAnyMonthAndSpecialDay()
        {
            var viewModel = new EventViewModel(new List<ScheduledEvent>(), Path.Combine(_folder, "e.json"));
            // The default format includes the year, and UseAnyYear drops it.
            Assert.Equal("yyyy/MM/dd HH:mm:ss", viewModel.StartingDateFormatString());
            viewModel.ScheduledEvent.UseAnyYear = true;
            Assert.Equal("MM/dd HH:mm:ss", viewModel.StartingDateFormatString());

            // A special day type makes the format start with a quote, which opens a literal in
            // .NET custom date formats. The expiring format then shortens to day and time.
            viewModel.SetAnyStartingMonthDayType(ScheduledEventDayType.LastDayOfMonth);
            Assert.StartsWith("'", viewModel.StartingDateFormatString());
            Assert.Equal("dd HH:mm:ss", viewModel.ExpiringDateFormatString());

            // After turning any-month off, UpdateUseAnyMonth must be called for the format to go
            // back to month and day.
            viewModel.ScheduledEvent.UseAnyMonth = false;
            viewModel.UpdateUseAnyMonth();
            Assert.Equal("MM/dd HH:mm:ss", viewModel.StartingDateFormatString());
        }

        [Fact]
        public async System.Threading.Tasks.Task TrackListPreview_ListsEntriesAndFollowsRotation()
        {
            string rot = Path.Combine(_folder, "list.rot");
            var entries = new[] { "a.wav", "b.wav", "c.wav" }.Select(x => new PlaylistEntryInfo { Filename = WriteWav(x) }).ToList();
            // Three entries are saved as a .rot playlist for the RotationTrack to load.
            new Salamandra.Engine.Services.Loaders.Playlists.RotPlaylistLoader().Save(rot, entries);
            var manager = new MultiTrackManager(null!);
            var track = new RotationTrack { Filename = rot };
            // RefreshTrack loads the list, and the two GetNextTrack calls then advance the
            // rotation twice.
            manager.RefreshTrack(track);
            manager.GetNextTrack(track);
            manager.GetNextTrack(track);

            // The preview lists all three entries. On Loading it is expected to focus the entry at
            // index 1, the second one handed out.
            var viewModel = new TrackListPreviewViewModel(track, new TrackBuilder(), manager);
            BaseTrack? focused = null;
            viewModel.FocusOnCurrentTrack = t => focused = t;
            await viewModel.Loading();
            // Closing runs right after Loading, and the assertions read state that was set during
            // Loading.
            viewModel.Closing();

            Assert.Equal(3, viewModel.Tracks.Count);
            Assert.Same(viewModel.Tracks[1], focused);
        }
    }
}
