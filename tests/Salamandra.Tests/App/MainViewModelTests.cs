/*
 * Drives MainViewModel the way the main window does, on a fresh instance of the class per test.
 * The constructor writes two tagged WAV files and a two-track playlist into a music folder under a
 * per-test temp folder. StartAsync then builds a view model over settings kept in that folder,
 * applying a change the test chooses and the command-line arguments it passes, and awaits its
 * Loading. Playback, tag reading and library scans run in the background, so tests poll with
 * WaitFor until the player history, the tracks or the written files show the outcome. Some tests
 * start again on the same folder to check what SaveSettings kept, and Dispose terminates the
 * players that were started.
 */
using Salamandra.DataAccess.Models;
using Salamandra.DataAccess.Repositories;
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Cartwall;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Events;
using Salamandra.Engine.Domain.Explorer;
using Salamandra.Engine.Domain.Settings;
using Salamandra.Engine.Domain.Sweepers;
using Salamandra.Engine.Domain.Tracks;
using Salamandra.Engine.Services;
using Salamandra.Engine.Services.Loaders;
using Salamandra.Engine.Services.Loaders.Playlists;
using Salamandra.Engine.Services.Loaders.Sweepers;
using Salamandra.Services.Players;
using Salamandra.Strings;
using Salamandra.Tests.Services;
using Salamandra.ViewModel;
using Xunit;

namespace Salamandra.Tests.App;

/// <summary>
/// The main window's jobs through MainViewModel as the window drives it (its commands and the
/// calls of MainWindow and PlaylistView), on a temp settings folder and the stand-in device.
/// </summary>
public class MainViewModelTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance of the class for each test, so each test gets its own temp
    /// folder, settings and media library.
    /// </summary>
    private readonly string _folder = ServicesTestFiles.NewTempFolder();
    private readonly string _music;
    /// <summary>
    /// Holds every view model that StartAsync made, restarts included, so Dispose can stop all
    /// their players.
    /// </summary>
    private readonly List<MainViewModel> _started = new();

    public MainViewModelTests()
    {
        _music = Path.Combine(_folder, "music");
        Directory.CreateDirectory(_music);
        ServicesTestFiles.WriteWav(_music, "a.wav", "Artist A", "Title A");
        ServicesTestFiles.WriteWav(_music, "b.wav", "Artist B", "Title B");
        // list.lst is the playlist that most tests pass as a start argument or open later.
        WritePlaylist("list.lst");
    }

    private string WritePlaylist(string name)
    {
        var path = Path.Combine(_music, name);
        // The playlist format as these tests use it: the first line is the track count, then one
        // line per track giving its length in milliseconds, a tab and the path. a.wav is listed as
        // 1500 ms and b.wav as 2500 ms, which the selection test adds up to 4 seconds.
        File.WriteAllText(path, $"2\n1500\t{Path.Combine(_music, "a.wav")}\n2500\t{Path.Combine(_music, "b.wav")}");
        return path;
    }

    private async Task<MainViewModel> StartAsync(Action<ApplicationSettings>? configure = null, params string[] args)
    {
        // The settings folder is fixed under the temp folder, so a second StartAsync in the same
        // test reads what the first one saved.
        var settingsPath = Path.Combine(_folder, "settings");
        Directory.CreateDirectory(settingsPath);
        // ApplicationManager.Instance is shared, so it is pointed at this test's folder before the
        // view model is built.
        ApplicationManager.Instance.SettingsPath = settingsPath;

        var log = new LogManager(Path.Combine(_folder, "logs"), "test - ", false);
        log.InitializeLog();
        var loader = new SettingsLoader<ApplicationSettings>(settingsPath, "Settings.salamandra");
        var settings = loader.LoadSettings();
        // The update check is pointed at a loopback address, so no start contacts the real
        // releases service.
        settings.UpdateCheckSettings.ApiAddress = "http://127.0.0.1:9/";
        // The change is made only on the loaded object, after loading and before construction. The
        // view model starts with it, but the file on disk keeps the old value until SaveSettings
        // runs.
        configure?.Invoke(settings);

        var viewModel = new MainViewModel(log, loader, settings, new SettingsService(log), args);
        _started.Add(viewModel);
        // A failure anywhere in this method surfaces as the exception of StartAsync, which the
        // damaged-settings test relies on.
        await viewModel.Loading();
        return viewModel;
    }

    private static async Task WaitFor(Func<bool> condition)
    {
        // Polls up to 100 times, 100 ms apart, about 10 seconds in all, and stops as soon as the
        // condition holds.
        for (int i = 0; i < 100 && !condition(); i++)
            await Task.Delay(100);

        // The condition is checked once more, so a timeout fails the test instead of letting it go
        // on.
        Assert.True(condition());
    }

    private static ShellExplorerItem Item(MainViewModel viewModel, string name)
    {
        // Single throws when no item carries the name or more than one does, which also fails the
        // test. Favorites are found by their full path here, because that is their FriendlyName.
        return viewModel.ShellExplorerService.Items.Single(x => x.FriendlyName == name);
    }

    [Fact]
    public async Task Start_LoadsThePlaylistNamedInTheArgs_AndTheHistoryPaneSetting()
    {
        var playlist = Path.Combine(_music, "list.lst");

        // An unknown option comes before the playlist path, and the playlist must still be found
        // among the arguments.
        var viewModel = await StartAsync(s => s.VisualSettings.PlayerHistoryVisible = false, "--x", playlist);

        Assert.Equal(new[] { "a", "b" }, viewModel.PlaylistManager.Tracks.Select(x => x.FriendlyName));
        // With a playlist loaded at start, its first track is lined up as the next to play.
        Assert.Equal(viewModel.PlaylistManager.Tracks[0], viewModel.PlayerViewModel.NextTrack);
        Assert.Equal(playlist, viewModel.RecentFilesService.RecentFileInfos.Single().Filename);
        Assert.False(viewModel.PlayerViewModel.PlayerHistoryVisible);

        // Reloading through the loader reads the file that SaveSettings wrote. Both the hidden
        // history pane and the recent file must therefore have been saved, not just held in
        // memory.
        viewModel.SaveSettings();
        Assert.False(viewModel.SettingsLoader.LoadSettings().VisualSettings.PlayerHistoryVisible);
        Assert.Equal(playlist, viewModel.SettingsLoader.LoadSettings().GeneralSettings.RecentFiles.Single().Filename);
    }

    [Fact]
    public async Task ShellDoubleClick_OpensFolder_AddsAudioFile_OpensPlaylistFile()
    {
        var viewModel = await StartAsync();

        // The explorer starts elsewhere, so the music folder's item is built by hand, as if it had
        // been listed and selected.
        viewModel.SelectedShellItem = new ShellExplorerItem(ShellItemType.Folder, _music, "music");
        viewModel.ShellItemDoubleClickCommand.Execute(null);
        // Opening a folder fills the list asynchronously. The three items are the two WAV files
        // and list.lst, in name order.
        await WaitFor(() => viewModel.ShellExplorerService.Items.Count == 3);
        Assert.Equal(new[] { "a.wav", "b.wav", "list.lst" }, viewModel.ShellExplorerService.Items.Select(x => x.FriendlyName));

        viewModel.SelectedShellItem = Item(viewModel, "b.wav");
        viewModel.ShellItemDoubleClickCommand.Execute(null);
        // A double-clicked audio file is appended to the playlist, which is empty here because no
        // playlist was given at start.
        var added = Assert.IsType<AudioFileTrack>(Assert.Single(viewModel.PlaylistManager.Tracks));
        Assert.Equal(Path.Combine(_music, "b.wav"), added.Filename);

        viewModel.SelectedShellItem = Item(viewModel, "list.lst");
        viewModel.ShellItemDoubleClickCommand.Execute(null);
        // Opening the playlist replaces the tracks, so the b.wav added before is gone and only a
        // and b from list.lst remain.
        Assert.Equal(new[] { "a", "b" }, viewModel.PlaylistManager.Tracks.Select(x => x.FriendlyName));
        Assert.Equal(Path.Combine(_music, "list.lst"), viewModel.PlaylistManager.Filename);

        // Backspace goes up and selects the folder that was left.
        await viewModel.ShellGoBack();
        Assert.Equal("music", viewModel.SelectedShellItem?.FriendlyName);
    }

    [Fact]
    public async Task AddFromShell_AddsEverySelectedFile()
    {
        var viewModel = await StartAsync();
        await viewModel.ShellExplorerService.ExplorePath(_music);

        // The command parameter is the list of selected items, which are added in that order.
        viewModel.AddToPlaylistFromShellCommand.Execute(new List<ShellExplorerItem> { Item(viewModel, "a.wav"), Item(viewModel, "b.wav") });

        Assert.Equal(new[] { "a.wav", "b.wav" }, viewModel.PlaylistManager.Tracks.Cast<AudioFileTrack>().Select(x => Path.GetFileName(x.Filename)));
    }

    [Fact]
    public async Task Selection_DurationAndTagsFollowTheSelectedTracks()
    {
        var viewModel = await StartAsync(null, Path.Combine(_music, "list.lst"));
        var player = viewModel.PlayerViewModel;
        var tracks = viewModel.PlaylistManager.Tracks.Cast<AudioFileTrack>().ToList();
        // Tags are read in the background, so the selection is checked only after both tracks have
        // them.
        await WaitFor(() => tracks.All(x => x.SongTags != null));

        // What PlaylistView.Playlist_SelectionChanged calls after the binding set SelectedTrack.
        player.SelectedTrack = tracks[1];
        player.UpdateSelectedTrackTags();
        // The duration comes from the selected items passed in, by adding up their playlist
        // lengths: 2500 ms for b alone.
        player.CalculateSelectedDuration(new List<object> { tracks[1] });
        Assert.Equal("Artist B", player.SelectedTrackTags?.Artist);
        Assert.Equal(TimeSpan.FromMilliseconds(2500), player.SelectedDuration);

        player.SelectedTrack = tracks[0];
        player.UpdateSelectedTrackTags();
        // With both tracks selected, 1500 + 2500 ms gives 4 seconds. The tags shown follow
        // SelectedTrack alone, which is a here.
        player.CalculateSelectedDuration(new List<object> { tracks[0], tracks[1] });
        Assert.Equal("Title A", player.SelectedTrackTags?.Title);
        Assert.Equal(TimeSpan.FromSeconds(4), player.SelectedDuration);
    }

    [Fact]
    public async Task NamePatternOfTheSettings_NamesTheTracksOnceTheirTagsAreRead()
    {
        var viewModel = await StartAsync(s => s.GeneralSettings.EnableFriendlyNamePattern = true, Path.Combine(_music, "list.lst"));

        // The friendly names change from file names to artist and title only once the tags arrive,
        // so the test waits for the new names.
        await WaitFor(() => viewModel.PlaylistManager.Tracks.Select(x => x.FriendlyName).SequenceEqual(new[] { "Artist A - Title A", "Artist B - Title B" }));
    }

    [Fact]
    public async Task Tags_AreReadForFilesAddedAndPlaylistsOpenedWellAfterTheStart()
    {
        var viewModel = await StartAsync();
        // The pauses put the addition and the opening well after start-up. Tags must therefore be
        // read for tracks that arrive later, not only for those loaded at start.
        await Task.Delay(1500);

        viewModel.AddFilesToPlaylist(new List<string> { Path.Combine(_music, "b.wav") });
        await WaitFor(() => viewModel.PlaylistManager.Tracks.Cast<AudioFileTrack>().All(x => x.SongTags?.Artist == "Artist B"));
        await Task.Delay(1500);

        // The opened playlist replaces b.wav, and the titles of both of its tracks must be read.
        viewModel.OpenPlaylist(Path.Combine(_music, "list.lst"));
        await WaitFor(() => viewModel.PlaylistManager.Tracks.Cast<AudioFileTrack>().All(x => x.SongTags?.Title != null));
        Assert.Equal(new[] { "Title A", "Title B" }, viewModel.PlaylistManager.Tracks.Cast<AudioFileTrack>().Select(x => x.SongTags!.Title));
    }

    [Fact]
    public async Task RandomFolderTrack_TheLibraryScansItsFolder_AndTheNextPickComesFromTheLibrary()
    {
        var folder = Path.Combine(_folder, "random");
        Directory.CreateDirectory(folder);
        ServicesTestFiles.WriteWav(folder, "r1.wav");
        ServicesTestFiles.WriteWav(folder, "r2.wav");
        var viewModel = await StartAsync();
        var player = viewModel.PlayerViewModel.CompletePlayer;
        // The folder path with ".dir" appended is added to the playlist as one track, the random
        // folder track of the test's name.
        viewModel.AddFilesToPlaylist(new List<string> { folder + ".dir" });
        // Opens a new session on each call and reads the library songs recorded under the folder,
        // whose path is given with a trailing separator.
        List<SongModel> Songs()
        {
            using var session = viewModel.ConnectionManager.Connect();
            return new SongsRepository(session).GetAllByFolder(folder + Path.DirectorySeparatorChar);
        }

        player.StartPlaybackCommand.Execute(null);
        // The first play is over once the history holds one entry and the player has stopped.
        await WaitFor(() => player.PlayerHistory.Count == 1 && !player.IsPlaying);
        await WaitFor(() => Songs().Count == 2 && !viewModel.MediaLibraryScanner.IsRunning);
        // The library has finished scanning both files, and none is marked as picked yet, so the
        // first pick left no mark in the library.
        Assert.DoesNotContain(Songs(), x => x.RandomPicked);

        player.StartPlaybackCommand.Execute(null);
        await WaitFor(() => player.PlayerHistory.Count == 2 && !player.IsPlaying);
        // The second play marks exactly one library song as picked, which shows that this pick
        // went through the library.
        Assert.Single(Songs(), x => x.RandomPicked);
    }

    [Fact]
    public async Task CustomTemplateTickedInFileTypes_WritesTheNowPlayingFile()
    {
        var nowPlaying = Path.Combine(_folder, "now.txt");
        var template = Path.Combine(_folder, "template.txt");
        // The template uses the artist tag and the friendly name. The expected result below fills
        // them with b's tag and its file name.
        File.WriteAllText(template, "On air: %artist% / %friendlyname%");
        var viewModel = await StartAsync(s => s.NowPlayingSettings = new NowPlayingSettings { EnableNowPlayingFile = true, OutputFile = nowPlaying }, Path.Combine(_music, "list.lst"));
        var player = viewModel.PlayerViewModel.CompletePlayer;
        await WaitFor(() => viewModel.PlaylistManager.Tracks.Cast<AudioFileTrack>().All(x => x.SongTags != null));

        // The File Types window's view model over the settings, as MainViewModel opens it.
        var fileTypes = new FileTypesViewModel(viewModel.ApplicationSettings.FileTypeSettings) { PickFolder = () => _music };
        fileTypes.NewTypeCommand.Execute(null);
        fileTypes.SelectedFileType!.Name = "Music";
        fileTypes.AddFolderCommand.Execute(null);
        fileTypes.SelectedFileType.UseCustomNowPlayingTemplate = true;
        fileTypes.SelectedFileType.NowPlayingTemplateFile = template;
        // No save or reload follows. The template reaching the output file therefore depends on
        // this view model editing the running settings' FileTypeSettings.
        Assert.True(fileTypes.Validate());

        player.StartPlaybackCommand.Execute(null);
        // Both tracks play, and the file ends up holding the text for the last one, b, filled in
        // through the custom template.
        await WaitFor(() => player.PlayerHistory.Count == 2 && !player.IsPlaying);
        Assert.Equal("On air: Artist B / b", File.ReadAllText(nowPlaying));
    }

    [Fact]
    public async Task RecentFiles_KeepTheFiveNewest_NewestFirst()
    {
        var viewModel = await StartAsync();
        // Six playlists, p1 to p6, are written. The settings start empty, so the recent list holds
        // only these.
        var playlists = Enumerable.Range(1, 6).Select(i => WritePlaylist($"p{i}.lst")).ToList();

        foreach (var playlist in playlists)
            viewModel.OpenPlaylist(playlist);
        // Reopening p3 moves it to the front rather than listing it twice.
        viewModel.OpenPlaylist(playlists[2]);

        // Five entries, newest first: p3, p6, p5, p4, p2. p1, which was opened first, has fallen
        // off the end.
        var expected = new[] { playlists[2], playlists[5], playlists[4], playlists[3], playlists[1] };
        Assert.Equal(expected, viewModel.RecentFilesService.RecentFileInfos.Select(x => x.Filename));
    }

    [Fact]
    public async Task CommandTracks_SwitchTheDetectorAndOpenTheirPlaylist_NowPlayingFollows()
    {
        var nowPlaying = Path.Combine(_folder, "now.txt");
        var outer = Path.Combine(_music, "outer.lst");
        // Both entries have -1 as their length. The first names a file that is never written, and
        // playing it must switch the silence detector on; the second is list.lst, played as a
        // track.
        File.WriteAllText(outer, $"2\n-1\t{Path.Combine(_music, "x.silencedetectenable")}\n-1\t{Path.Combine(_music, "list.lst")}");
        var viewModel = await StartAsync(s => s.NowPlayingSettings = new NowPlayingSettings { EnableNowPlayingFile = true, OutputFile = nowPlaying }, outer);
        var player = viewModel.PlayerViewModel.CompletePlayer;

        player.StartPlaybackCommand.Execute(null);

        // The run ends with three history entries. The history lists the newest first, so its
        // first two are b and then a from the opened list.
        await WaitFor(() => player.PlayerHistory.Count == 3 && !player.IsPlaying);
        Assert.Equal(new[] { "b", "a" }, player.PlayerHistory.Take(2).Select(x => x.Name));
        Assert.True(player.SoundEngine.EnableSilenceDetector);
        // Playing the playlist track made list.lst the current playlist.
        Assert.Equal(Path.Combine(_music, "list.lst"), viewModel.PlaylistManager.Filename);
        // The now-playing file follows into the opened playlist and ends on b.
        Assert.Equal("b", File.ReadAllText(nowPlaying));
    }

    [Fact]
    public async Task DueEvent_StartsTheStoppedPlayer()
    {
        var viewModel = await StartAsync();
        var player = viewModel.PlayerViewModel.CompletePlayer;

        // One event is set half a second ahead, with b.wav as its file, while the player is
        // stopped and the playlist is empty.
        viewModel.ScheduleManager.SetEvents(new List<ScheduledEvent>
        {
            new() { Id = 1, Filename = Path.Combine(_music, "b.wav"), StartingDateTime = DateTime.Now.AddSeconds(0.5) }
        });

        await WaitFor(() => player.PlayerHistory.Count == 1);
        Assert.Equal("b", player.PlayerHistory[0].Name);
    }

    [Fact]
    public async Task DamagedSettingsOrMediaLibrary_GiveTheUnexpectedErrorText()
    {
        var settingsPath = Path.Combine(_folder, "settings");
        Directory.CreateDirectory(settingsPath);
        var settingsFile = Path.Combine(settingsPath, "Settings.salamandra");

        // The JSON is cut off, so loading the settings throws and the first start fails.
        File.WriteAllText(settingsFile, "{\"GeneralSettings\": {");
        var settingsError = await Assert.ThrowsAnyAsync<Exception>(() => StartAsync());
        // The settings file is removed, so the second failure comes from the media library file
        // alone.
        File.Delete(settingsFile);
        File.WriteAllText(Path.Combine(settingsPath, MainViewModel.MediaLibraryDatabaseName), "This is not a database.");
        var databaseError = await Assert.ThrowsAnyAsync<Exception>(() => StartAsync());

        foreach (var error in new[] { settingsError, databaseError })
        {
            // The text must begin with the unexpected-error message, filled with the exception's
            // own message, and end with the note that the program would normally close.
            var text = MainViewModel.GetUnexpectedErrorMessage(error);
            Assert.StartsWith(string.Format(ViewsTexts.Application_Info_UnexpectedErrorOccurred, error.Message), text);
            Assert.EndsWith(ViewsTexts.Application_Info_NormallyProgramWouldClose, text);
        }
    }

    [Fact]
    public async Task TruncatedEventsAndBlacklist_TheStartGoesOn()
    {
        var settingsPath = Path.Combine(_folder, "settings");
        Directory.CreateDirectory(settingsPath);
        // Both files are cut off in the middle of the JSON, and the start is expected to go on
        // past them.
        File.WriteAllText(Path.Combine(settingsPath, MainViewModel.EventsFileName), "[{\"Id\": 1, \"Filen");
        File.WriteAllText(Path.Combine(settingsPath, BlacklistInfoLoader.DefaultFilename), "{\"Black");

        var viewModel = await StartAsync(null, Path.Combine(_music, "list.lst"));

        // The playlist given as a start argument still loads in full, and the damaged events leave
        // the schedule empty.
        Assert.Equal(2, viewModel.PlaylistManager.Tracks.Count);
        Assert.Empty(viewModel.ScheduleManager.Events);
    }

    [Fact]
    public async Task RemovedFolderAndBrokenPlaylist_AreShownAndTheListsKept()
    {
        var viewModel = await StartAsync();
        var errors = new List<string>();
        // ShowWarning is replaced, so messages are collected instead of being shown in dialogs.
        viewModel.ShowWarning = errors.Add;
        Directory.CreateDirectory(Path.Combine(_music, "gone"));
        await viewModel.ShellExplorerService.ExplorePath(_music);
        var listed = viewModel.ShellExplorerService.Items.ToList();

        // The folder is deleted after it was listed, so its item is still shown while the folder
        // no longer exists.
        Directory.Delete(Path.Combine(_music, "gone"));
        viewModel.SelectedShellItem = Item(viewModel, "gone");
        await viewModel.ShellItemDoubleClick();

        // The message carries the reason text, and the list stays as it was instead of being
        // cleared.
        Assert.Equal(string.Format(ViewsTexts.Misc_Error_CouldntOpenRequestedFolder, "Directory doesn't exist."), errors.Single());
        Assert.Equal(listed, viewModel.ShellExplorerService.Items);

        var broken = Path.Combine(_music, "broken.lst");
        // The header announces three tracks, but only one line follows.
        File.WriteAllText(broken, "3\n1500\ta.wav");
        viewModel.OpenPlaylist(broken);

        // The second warning names the file, then gives the reason for the count mismatch on the
        // next line.
        Assert.Equal(string.Format(ViewsTexts.MainWindow_Error_PlaylistOpenGeneric, $"{broken}{Environment.NewLine}Track count is different than expected."), errors[1]);
    }

    [Fact]
    public async Task RotationWithoutHeader_IsLeftAsItWasWhenPlayed_AndThePreviewShowsWhy()
    {
        var rotation = Path.Combine(_music, "r.rot");
        // The rotation file has entries but no header line. Its bytes are kept so the test can
        // prove that playing it leaves the file untouched.
        File.WriteAllText(rotation, $"file0={Path.Combine(_music, "a.wav")}\nlength0=1500\nnumberofentries=1\nnextindex=0\n");
        var bytes = File.ReadAllBytes(rotation);
        var outer = Path.Combine(_music, "outer.lst");
        File.WriteAllText(outer, $"2\n-1\t{rotation}\n2500\t{Path.Combine(_music, "b.wav")}");
        var viewModel = await StartAsync(null, outer);
        var player = viewModel.PlayerViewModel.CompletePlayer;

        player.StartPlaybackCommand.Execute(null);
        // Waiting for b shows that the player went past the rotation track to the next one.
        await WaitFor(() => player.PlayerHistory.Any(x => x.Name == "b"));

        // The file must match what was written byte for byte, so nothing was saved back to it
        // during play.
        Assert.Equal(bytes, File.ReadAllBytes(rotation));
        var errors = new List<string>();
        // The preview window's view model is built over that rotation track with its warnings
        // collected, and its Loading must report the missing header once.
        var preview = new TrackListPreviewViewModel((RotationTrack)viewModel.PlaylistManager.Tracks[0], viewModel.TrackBuilder, viewModel.MultiTrackManager) { ShowWarning = errors.Add };
        await preview.Loading();
        Assert.Equal(string.Format(ViewsTexts.MainWindow_Error_PlaylistParsing, "Playlist header not found."), errors.Single());
    }

    [Fact]
    public async Task SavePlaylist_WritesTheChangeToItsFile_SaveAsWritesANewFile()
    {
        var playlist = Path.Combine(_music, "list.lst");
        var copy = Path.Combine(_music, "copy.lst");
        var viewModel = await StartAsync(null, playlist);
        // Appending a.wav makes three tracks and leaves unsaved changes.
        viewModel.AddFilesToPlaylist(new List<string> { Path.Combine(_music, "a.wav") });

        // Ctrl+S writes the open playlist to its own file.
        viewModel.SavePlaylist(false);
        // The save clears the unsaved flag, and reopening the file reads all three tracks back.
        Assert.False(viewModel.PlaylistManager.HasUnsavedChanges);
        viewModel.OpenPlaylist(playlist);
        Assert.Equal(new[] { "a", "b", "a" }, viewModel.PlaylistManager.Tracks.Select(x => x.FriendlyName));

        // Ctrl+Shift+S asks for a new file, which the playlist and the recent files then name.
        viewModel.AskPlaylistFilename = () => copy;
        viewModel.SavePlaylist(true);
        Assert.Equal(copy, viewModel.PlaylistManager.Filename);
        // The new file becomes the playlist's file and the newest recent entry. When reopened, it
        // holds the same three tracks.
        Assert.Equal(copy, viewModel.RecentFilesService.RecentFileInfos[0].Filename);
        viewModel.OpenPlaylist(copy);
        Assert.Equal(3, viewModel.PlaylistManager.Tracks.Count);
    }

    [Fact]
    public async Task Security_TickedSettingsNeedThePassword_WrongOrCancelledKeepsTheWindowClosed()
    {
        // Security is on, with only the Settings action protected.
        var viewModel = await StartAsync(s => s.SecuritySettings = new SecuritySettings { EnableSecurity = true, Password = "secret", Actions = new List<string> { "Settings" } });
        var warnings = new List<string>();
        viewModel.ShowWarning = warnings.Add;

        // The check Ctrl+Shift+O makes before the settings window opens.
        viewModel.AskPassword = () => "wrong";
        Assert.False(viewModel.CheckPassword("Settings"));
        // A wrong password refuses the action and shows the single wrong-password warning.
        Assert.Equal(ViewsTexts.Misc_WrongPassword, Assert.Single(warnings));
        // Null, which stands for a cancelled prompt, refuses the action as well.
        viewModel.AskPassword = () => null;
        Assert.False(viewModel.CheckPassword("Settings"));
        viewModel.AskPassword = () => "secret";
        Assert.True(viewModel.CheckPassword("Settings"));

        // An action not ticked opens without asking.
        viewModel.AskPassword = () => throw new InvalidOperationException();
        Assert.True(viewModel.CheckPassword("FileTypes"));
    }

    [Fact]
    public async Task ShellFavorite_ListedBesideTheDrivesAfterARestart_UnmarkedIsGone_MissingIsDropped()
    {
        // This second folder is marked as a favorite and deleted later, to test the missing case.
        var gone = Path.Combine(_folder, "gone");
        Directory.CreateDirectory(gone);
        var viewModel = await StartAsync();
        foreach (var folder in new[] { _music, gone })
        {
            await viewModel.ShellExplorerService.ExplorePath(folder);
            // Each folder is explored before it is marked, so the toggle acts on the current path.
            viewModel.ToggleShellFavoriteCommand.Execute(null);
            Assert.True(viewModel.ShellIsFavoritePath);
        }
        // The settings are saved, so the next start, on the same settings folder, reads the
        // favorites.
        viewModel.SaveSettings();

        viewModel = await StartAsync();
        // After a restart, both favorites come last in the explorer list, in the order they were
        // marked.
        Assert.Equal(new[] { _music, gone }, viewModel.ShellExplorerService.Items.TakeLast(2).Select(x => x.Path));
        viewModel.SelectedShellItem = Item(viewModel, _music);
        await viewModel.ShellItemDoubleClick();
        Assert.True(viewModel.ShellIsFavoritePath);
        // Once opened, the folder shows as a favorite. The toggle now unmarks it, and the change
        // is saved.
        viewModel.ToggleShellFavoriteCommand.Execute(null);
        Assert.False(viewModel.ShellIsFavoritePath);
        viewModel.SaveSettings();

        // The second favorite's folder is removed before the third start.
        Directory.Delete(gone);
        viewModel = await StartAsync();
        var warnings = new List<string>();
        viewModel.ShowWarning = warnings.Add;
        // The unmarked folder is no longer listed.
        Assert.DoesNotContain(viewModel.ShellExplorerService.Items, x => x.Path == _music);
        viewModel.SelectedShellItem = Item(viewModel, gone);
        // Opening the missing favorite warns once and removes it from the list and from the
        // settings, which leaves no favorites at all.
        await viewModel.ShellItemDoubleClick();
        Assert.Equal(ViewsTexts.MainWindow_Dialog_DeleteShellFavoriteDoesntExist, Assert.Single(warnings));
        Assert.DoesNotContain(viewModel.ShellExplorerService.Items, x => x.Path == gone);
        Assert.Empty(viewModel.ApplicationSettings.ShellExplorerSettings.FavoritePaths);
    }

    [Fact]
    public async Task AuxPlayer_OpenedPlayedAndClosed_LeavesTheDeviceToTheMainPlayer()
    {
        var viewModel = await StartAsync(null, Path.Combine(_music, "list.lst"));
        // Opens one aux player, plays a.wav through it to the end, then closes it.
        viewModel.OpenAuxPlayerCommand.Execute(null);
        var aux = viewModel.AuxPlayers.Single().CompletePlayer;
        aux.PlaylistManager.AddFiles(new[] { Path.Combine(_music, "a.wav") });
        aux.StartPlaybackCommand.Execute(null);
        await WaitFor(() => aux.PlayerHistory.Count == 1 && !aux.IsPlaying);
        viewModel.CloseAuxPlayerCommand.Execute(null);

        var player = viewModel.PlayerViewModel.CompletePlayer;
        player.StartPlaybackCommand.Execute(null);

        await WaitFor(() => player.PlayerHistory.Count == 2 && !player.IsPlaying);
        // Both entries must have OK status, so the closed aux player left nothing behind that
        // stops the main one from playing.
        Assert.All(player.PlayerHistory, x => Assert.Equal(PlayerLogStatus.OK, x.Status));
    }

    /// <summary>
    /// The list as Ctrl+Shift+W opens it (with no PreListenService: it can't be made here), and the
    /// sweeper window's part as its bindings and handlers drive the view model: the folder target's
    /// radio button, the folder typed (and left), the position, talk-over on, OK.
    /// </summary>
    private class SweeperWindowList(MainViewModel main, string folder) : SweeperListViewModel(main.SweeperManager, main.ApplicationSettings, null!)
    {
        /// <summary>
        /// Replaces the dialog: instead of showing a window, it drives the dialog's view model as
        /// the window would and returns what the dialog reported on closing.
        /// </summary>
        protected override bool? ShowSweeperAudioDialog(SweeperAudioViewModel dialog)
        {
            bool? result = null;
            // The result stays null unless the dialog raises CloseWindow, just as it would for a
            // window left open.
            dialog.CloseWindow += r => result = r;
            dialog.Loading();
            dialog.SweeperAudio.SweeperTargetType = SweeperTargetType.LocalPath;
            // Executed as the radio button's handler does after the target type changes.
            dialog.TargetTypeChangedCommand.Execute(null);
            dialog.SweeperAudio.TargetPath = folder;
            // Called as when the typed folder box loses focus, so the position field follows the
            // new target.
            dialog.RefreshTargetAudioPosition();
            dialog.SweeperAudio.TargetPosInSeconds = 1;
            dialog.SweeperAudio.EnableTalkOver = true;
            // OK validates, and if the input is valid it closes the dialog with the result that
            // the list then acts on.
            dialog.ValidateAndCloseCommand.Execute(null);
            return result;
        }
    }

    /// <summary>
    /// The list as Ctrl+Shift+C opens it, and the cart window's part as its bindings drive the view
    /// model: the name emptied (OK is refused), then a new name and loop mode, OK.
    /// </summary>
    private class CartWindowList(MainViewModel main, List<string> warnings) : CartwallGroupsListViewModel(main.CartwallManager, main.ApplicationSettings)
    {
        protected override bool? ShowCartwallAudioDialog(CartwallAudioViewModel dialog)
        {
            bool? result = null;
            dialog.CloseWindow += r => result = r;
            // Warnings go to the test's list, so the validation text can be checked.
            dialog.ShowWarning = warnings.Add;
            dialog.Loading();
            dialog.CartwallAudio.Name = "";
            // An empty name must be refused, which means no CloseWindow is raised and the result
            // is still null.
            dialog.ValidateAndCloseCommand.Execute(null);
            Assert.Null(result);
            dialog.CartwallAudio.Name = "Loop bed";
            dialog.CartwallAudio.EnableLoopMode = true;
            // With a name and loop mode set, OK closes the dialog.
            dialog.ValidateAndCloseCommand.Execute(null);
            return result;
        }
    }

    /// <summary>
    /// A cartwall file of one group per file, each with that file as its one cart.
    /// </summary>
    private string WriteCartwall(params string[] files)
    {
        // A standalone manager, tied to no view model and used only to write the file.
        var cartwall = new CartwallManager();
        for (int i = 0; i < files.Length; i++)
            cartwall.Groups.Add(new CartwallGroup { Id = i + 1, Name = $"Group {i + 1}", Audios = { new CartwallAudio { Id = 1, Name = Path.GetFileNameWithoutExtension(files[i]), Filename = files[i] } } });

        // The path is fixed, so a second call in the same test would overwrite the first file.
        var path = Path.Combine(_folder, "carts.scar");
        cartwall.SaveToFile(path);
        return path;
    }

    [Fact]
    public async Task Sweeper_EditedInItsWindow_IsSavedAndPlaysAtItsPositionWithTalkOver()
    {
        // A 2-second target, long enough for a sweeper at the 1-second mark to fire. The jingle
        // uses the default length.
        var target = ServicesTestFiles.WriteWav(_music, "long.wav", tenthsOfSecond: 20);
        var jingle = ServicesTestFiles.WriteWav(_folder, "jingle.wav");
        var sweepers = Path.Combine(_folder, "sweepers.json");
        // The stored sweeper starts on another file with talk-over off, so the saved values
        // checked below can only come from the edit.
        new SweepersJsonLoader().Save(sweepers, new List<SweeperAudio> { new() { Id = 1, TargetPath = Path.Combine(_folder, "other.wav"), AudioPath = jingle, EnableTalkOver = false } });
        var viewModel = await StartAsync(s => s.SweeperSettings.SweepersFilename = sweepers);
        var player = viewModel.PlayerViewModel.CompletePlayer;
        var played = new List<(double Position, VoiceOverAudio Audio)>();
        // Records the main stream's position at the moment the voice-over is asked for. The lock
        // is needed because WaitFor reads the list while playback may add to it.
        viewModel.PlayVoiceOverAudio = (audio, mode) => { lock (played) played.Add((player.SoundEngine.SoundStreams[player.SoundStreamIndex].Position, audio)); };

        var list = new SweeperWindowList(viewModel, _music);
        list.Loading();
        list.SelectedSweeper = list.Sweepers[0];
        list.EditSweeperCommand.Execute(null);
        // Closing with OK saves the list to the sweepers file, which is read back here.
        Assert.True(list.Closing(true));
        var saved = Assert.Single(new SweepersJsonLoader().Load(sweepers));
        // These are the folder target, the 1-second position and the talk-over setting that the
        // dialog set.
        Assert.Equal((SweeperTargetType.LocalPath, 1d, true), (saved.SweeperTargetType, saved.TargetPosInSeconds, saved.EnableTalkOver));

        viewModel.ToggleSweepersCommand.Execute(null);
        // long.wav sits in the music folder, which is the sweeper's new target.
        viewModel.AddToPlaylistFromShellCommand.Execute(new List<ShellExplorerItem> { new(ShellItemType.File, target, "long.wav") });
        player.StartPlaybackCommand.Execute(null);

        await WaitFor(() => { lock (played) return played.Count == 1; });
        var (position, voiceOver) = played[0];
        // The voice-over must be requested near the 1-second position, at most 0.05 s early and
        // 0.3 s late.
        Assert.InRange(position, 0.95, 1.3);
        Assert.Equal(jingle, ((AudioFileTrack)voiceOver.Track).Filename);
        Assert.True(voiceOver.EnableTalkOver);
    }

    [Fact]
    public async Task Cart_EmptyNameIsRefusedWithItsText_RenamedLoopingCartIsSavedAndLoops()
    {
        // A half-second cart in a one-group cartwall, which is set as the cartwall file at start.
        var carts = WriteCartwall(ServicesTestFiles.WriteWav(_music, "bed.wav", tenthsOfSecond: 5));
        var viewModel = await StartAsync(s => s.CartwallSettings.CartwallFilename = carts);
        var warnings = new List<string>();

        var list = new CartWindowList(viewModel, warnings);
        list.Loading();
        list.SelectedAudio = list.SelectedGroup!.Audios[0];
        list.EditCartwallAudioCommand.Execute(null);
        Assert.True(list.Closing(true));
        // The name-validation text was shown exactly once, and nothing else was shown.
        Assert.Equal(new[] { ViewsTexts.CartwallAudioWindow_Validation_Name }, warnings);
        var saved = new CartwallManager();
        saved.LoadFromFile(carts);
        // Read back from the file, the new name and loop mode were both saved.
        Assert.Equal(("Loop bed", true), (saved.Groups[0].Audios[0].Name, saved.Groups[0].Audios[0].EnableLoopMode));

        // Ctrl+1, the cart played as PreListenService opens it and its window starts it.
        VoiceOverPlayerViewModel? cart = null;
        viewModel.PlayVoiceOverAudio = (audio, mode) =>
        {
            // Builds and starts the cart's player as described above, so the cart actually plays.
            cart = new VoiceOverPlayerViewModel(audio, mode, AudioPlayerType.CustomCart, viewModel.ApplicationSettings, viewModel.FileTypeManager,
                viewModel.MediaLibraryScanner, viewModel.MultiTrackManager, viewModel.TrackBuilder, viewModel.SettingsService, viewModel.DeviceManager);
            cart.Initialize();
        };
        // Index 0 is the first cart of the current group.
        viewModel.PlayCartwallAudioCommand.Execute(0);

        // Two history entries for a half-second cart mean it looped at least once.
        await WaitFor(() => cart!.TrackPlayer.PlayerHistory.Count == 2);
        // This player is not in _started, so it is stopped here.
        cart!.Terminate();
    }

    [Fact]
    public async Task CartKeys_PlayTheGroupConfirmedInTheCartwallList_KeptWithTheSettings()
    {
        var carts = WriteCartwall(Path.Combine(_music, "a.wav"), Path.Combine(_music, "b.wav"));
        var viewModel = await StartAsync(s => s.CartwallSettings.CartwallFilename = carts);
        var played = new List<VoiceOverAudio>();
        viewModel.PlayVoiceOverAudio = (audio, mode) => played.Add(audio);

        var list = new CartwallGroupsListViewModel(viewModel.CartwallManager, viewModel.ApplicationSettings); // as Ctrl+Shift+C opens it
        list.Loading();
        // Group 2 holds b.wav, and OK makes it the current group.
        list.SelectedGroup = list.Groups[1];
        Assert.True(list.Closing(true));
        viewModel.PlayCartwallAudioCommand.Execute(0); // Ctrl+1

        // The first cart key now plays the first cart of group 2, b.wav, instead of a.wav from
        // group 1.
        Assert.Equal(Path.Combine(_music, "b.wav"), ((AudioFileTrack)Assert.Single(played).Track).Filename);
        viewModel.SaveSettings();
        // The current group id is written out with the settings.
        Assert.Equal(2, viewModel.SettingsLoader.LoadSettings().CartwallSettings.CurrentGroupId);
        list.Loading(); // opened again, at the current group
        // Reopening the list selects the current group.
        Assert.Equal(2, list.SelectedGroup?.Id);
    }

    public void Dispose()
    {
        // Stops the main player of each started view model, restarts included, so no playback goes
        // on after the test.
        foreach (var viewModel in _started)
            viewModel.PlayerViewModel.CompletePlayer.Terminate();
    }
}
