using Salamandra.DataAccess.Models;
using Salamandra.DataAccess.Repositories;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Events;
using Salamandra.Engine.Domain.Explorer;
using Salamandra.Engine.Domain.Settings;
using Salamandra.Engine.Domain.Tracks;
using Salamandra.Engine.Services;
using Salamandra.Engine.Services.Loaders;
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
    private readonly string _folder = ServicesTestFiles.NewTempFolder();
    private readonly string _music;
    private readonly List<MainViewModel> _started = new();

    public MainViewModelTests()
    {
        _music = Path.Combine(_folder, "music");
        Directory.CreateDirectory(_music);
        ServicesTestFiles.WriteWav(_music, "a.wav", "Artist A", "Title A");
        ServicesTestFiles.WriteWav(_music, "b.wav", "Artist B", "Title B");
        WritePlaylist("list.lst");
    }

    private string WritePlaylist(string name)
    {
        var path = Path.Combine(_music, name);
        File.WriteAllText(path, $"2\n1500\t{Path.Combine(_music, "a.wav")}\n2500\t{Path.Combine(_music, "b.wav")}");
        return path;
    }

    private async Task<MainViewModel> StartAsync(Action<ApplicationSettings>? configure = null, params string[] args)
    {
        var settingsPath = Path.Combine(_folder, "settings");
        Directory.CreateDirectory(settingsPath);
        ApplicationManager.Instance.SettingsPath = settingsPath;

        var log = new LogManager(Path.Combine(_folder, "logs"), "test - ", false);
        log.InitializeLog();
        var loader = new SettingsLoader<ApplicationSettings>(settingsPath, "Settings.salamandra");
        var settings = loader.LoadSettings();
        settings.UpdateCheckSettings.ApiAddress = "http://127.0.0.1:9/";
        configure?.Invoke(settings);

        var viewModel = new MainViewModel(log, loader, settings, new SettingsService(log), args);
        _started.Add(viewModel);
        await viewModel.Loading();
        return viewModel;
    }

    private static async Task WaitFor(Func<bool> condition)
    {
        for (int i = 0; i < 100 && !condition(); i++)
            await Task.Delay(100);

        Assert.True(condition());
    }

    private static ShellExplorerItem Item(MainViewModel viewModel, string name)
    {
        return viewModel.ShellExplorerService.Items.Single(x => x.FriendlyName == name);
    }

    [Fact]
    public async Task Start_LoadsThePlaylistNamedInTheArgs_AndTheHistoryPaneSetting()
    {
        var playlist = Path.Combine(_music, "list.lst");

        var viewModel = await StartAsync(s => s.VisualSettings.PlayerHistoryVisible = false, "--x", playlist);

        Assert.Equal(new[] { "a", "b" }, viewModel.PlaylistManager.Tracks.Select(x => x.FriendlyName));
        Assert.Equal(viewModel.PlaylistManager.Tracks[0], viewModel.PlayerViewModel.NextTrack);
        Assert.Equal(playlist, viewModel.RecentFilesService.RecentFileInfos.Single().Filename);
        Assert.False(viewModel.PlayerViewModel.PlayerHistoryVisible);

        viewModel.SaveSettings();
        Assert.False(viewModel.SettingsLoader.LoadSettings().VisualSettings.PlayerHistoryVisible);
        Assert.Equal(playlist, viewModel.SettingsLoader.LoadSettings().GeneralSettings.RecentFiles.Single().Filename);
    }

    [Fact]
    public async Task ShellDoubleClick_OpensFolder_AddsAudioFile_OpensPlaylistFile()
    {
        var viewModel = await StartAsync();

        viewModel.SelectedShellItem = new ShellExplorerItem(ShellItemType.Folder, _music, "music");
        viewModel.ShellItemDoubleClickCommand.Execute(null);
        await WaitFor(() => viewModel.ShellExplorerService.Items.Count == 3);
        Assert.Equal(new[] { "a.wav", "b.wav", "list.lst" }, viewModel.ShellExplorerService.Items.Select(x => x.FriendlyName));

        viewModel.SelectedShellItem = Item(viewModel, "b.wav");
        viewModel.ShellItemDoubleClickCommand.Execute(null);
        var added = Assert.IsType<AudioFileTrack>(Assert.Single(viewModel.PlaylistManager.Tracks));
        Assert.Equal(Path.Combine(_music, "b.wav"), added.Filename);

        viewModel.SelectedShellItem = Item(viewModel, "list.lst");
        viewModel.ShellItemDoubleClickCommand.Execute(null);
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

        viewModel.AddToPlaylistFromShellCommand.Execute(new List<ShellExplorerItem> { Item(viewModel, "a.wav"), Item(viewModel, "b.wav") });

        Assert.Equal(new[] { "a.wav", "b.wav" }, viewModel.PlaylistManager.Tracks.Cast<AudioFileTrack>().Select(x => Path.GetFileName(x.Filename)));
    }

    [Fact]
    public async Task Selection_DurationAndTagsFollowTheSelectedTracks()
    {
        var viewModel = await StartAsync(null, Path.Combine(_music, "list.lst"));
        var player = viewModel.PlayerViewModel;
        var tracks = viewModel.PlaylistManager.Tracks.Cast<AudioFileTrack>().ToList();
        await WaitFor(() => tracks.All(x => x.SongTags != null));

        // What PlaylistView.Playlist_SelectionChanged calls after the binding set SelectedTrack.
        player.SelectedTrack = tracks[1];
        player.UpdateSelectedTrackTags();
        player.CalculateSelectedDuration(new List<object> { tracks[1] });
        Assert.Equal("Artist B", player.SelectedTrackTags?.Artist);
        Assert.Equal(TimeSpan.FromMilliseconds(2500), player.SelectedDuration);

        player.SelectedTrack = tracks[0];
        player.UpdateSelectedTrackTags();
        player.CalculateSelectedDuration(new List<object> { tracks[0], tracks[1] });
        Assert.Equal("Title A", player.SelectedTrackTags?.Title);
        Assert.Equal(TimeSpan.FromSeconds(4), player.SelectedDuration);
    }

    [Fact]
    public async Task NamePatternOfTheSettings_NamesTheTracksOnceTheirTagsAreRead()
    {
        var viewModel = await StartAsync(s => s.GeneralSettings.EnableFriendlyNamePattern = true, Path.Combine(_music, "list.lst"));

        await WaitFor(() => viewModel.PlaylistManager.Tracks.Select(x => x.FriendlyName).SequenceEqual(new[] { "Artist A - Title A", "Artist B - Title B" }));
    }

    [Fact]
    public async Task Tags_AreReadForFilesAddedAndPlaylistsOpenedWellAfterTheStart()
    {
        var viewModel = await StartAsync();
        await Task.Delay(1500);

        viewModel.AddFilesToPlaylist(new List<string> { Path.Combine(_music, "b.wav") });
        await WaitFor(() => viewModel.PlaylistManager.Tracks.Cast<AudioFileTrack>().All(x => x.SongTags?.Artist == "Artist B"));
        await Task.Delay(1500);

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
        viewModel.AddFilesToPlaylist(new List<string> { folder + ".dir" });
        List<SongModel> Songs()
        {
            using var session = viewModel.ConnectionManager.Connect();
            return new SongsRepository(session).GetAllByFolder(folder + Path.DirectorySeparatorChar);
        }

        player.StartPlaybackCommand.Execute(null);
        await WaitFor(() => player.PlayerHistory.Count == 1 && !player.IsPlaying);
        await WaitFor(() => Songs().Count == 2 && !viewModel.MediaLibraryScanner.IsRunning);
        Assert.DoesNotContain(Songs(), x => x.RandomPicked);

        player.StartPlaybackCommand.Execute(null);
        await WaitFor(() => player.PlayerHistory.Count == 2 && !player.IsPlaying);
        Assert.Single(Songs(), x => x.RandomPicked);
    }

    [Fact]
    public async Task CustomTemplateTickedInFileTypes_WritesTheNowPlayingFile()
    {
        var nowPlaying = Path.Combine(_folder, "now.txt");
        var template = Path.Combine(_folder, "template.txt");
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
        Assert.True(fileTypes.Validate());

        player.StartPlaybackCommand.Execute(null);
        await WaitFor(() => player.PlayerHistory.Count == 2 && !player.IsPlaying);
        Assert.Equal("On air: Artist B / b", File.ReadAllText(nowPlaying));
    }

    [Fact]
    public async Task RecentFiles_KeepTheFiveNewest_NewestFirst()
    {
        var viewModel = await StartAsync();
        var playlists = Enumerable.Range(1, 6).Select(i => WritePlaylist($"p{i}.lst")).ToList();

        foreach (var playlist in playlists)
            viewModel.OpenPlaylist(playlist);
        viewModel.OpenPlaylist(playlists[2]);

        var expected = new[] { playlists[2], playlists[5], playlists[4], playlists[3], playlists[1] };
        Assert.Equal(expected, viewModel.RecentFilesService.RecentFileInfos.Select(x => x.Filename));
    }

    [Fact]
    public async Task CommandTracks_SwitchTheDetectorAndOpenTheirPlaylist_NowPlayingFollows()
    {
        var nowPlaying = Path.Combine(_folder, "now.txt");
        var outer = Path.Combine(_music, "outer.lst");
        File.WriteAllText(outer, $"2\n-1\t{Path.Combine(_music, "x.silencedetectenable")}\n-1\t{Path.Combine(_music, "list.lst")}");
        var viewModel = await StartAsync(s => s.NowPlayingSettings = new NowPlayingSettings { EnableNowPlayingFile = true, OutputFile = nowPlaying }, outer);
        var player = viewModel.PlayerViewModel.CompletePlayer;

        player.StartPlaybackCommand.Execute(null);

        await WaitFor(() => player.PlayerHistory.Count == 3 && !player.IsPlaying);
        Assert.Equal(new[] { "b", "a" }, player.PlayerHistory.Take(2).Select(x => x.Name));
        Assert.True(player.SoundEngine.EnableSilenceDetector);
        Assert.Equal(Path.Combine(_music, "list.lst"), viewModel.PlaylistManager.Filename);
        Assert.Equal("b", File.ReadAllText(nowPlaying));
    }

    [Fact]
    public async Task DueEvent_StartsTheStoppedPlayer()
    {
        var viewModel = await StartAsync();
        var player = viewModel.PlayerViewModel.CompletePlayer;

        viewModel.ScheduleManager.SetEvents(new List<ScheduledEvent>
        {
            new() { Id = 1, Filename = Path.Combine(_music, "b.wav"), StartingDateTime = DateTime.Now.AddSeconds(0.5) }
        });

        await WaitFor(() => player.PlayerHistory.Count == 1);
        Assert.Equal("b", player.PlayerHistory[0].Name);
    }

    public void Dispose()
    {
        foreach (var viewModel in _started)
            viewModel.PlayerViewModel.CompletePlayer.Terminate();
    }
}
