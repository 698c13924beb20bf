/*
 * Tests MediaLibraryScanner against a library database in a fresh temp folder. The constructor
 * creates the database through MediaLibraryUpdater before building the scanner on the same
 * ConnectionManager. NewMusicFolder writes three short WAVs, runs an initial scan and then a scan
 * of the folder. The tests read the stored songs back through SongsRepository. Scans are started
 * on a plain thread and waited on by polling IsRunning.
 */
using Salamandra.DataAccess.Models;
using Salamandra.DataAccess.Repositories;
using Salamandra.DataAccess.Services;
using Salamandra.Engine.Services;
using Xunit;

namespace Salamandra.Tests.Services;

public class MediaLibraryScannerTests
{
    private readonly string _root = ServicesTestFiles.NewTempFolder();
    private readonly ConnectionManager _connection;
    private readonly MediaLibraryScanner _scanner;

    public MediaLibraryScannerTests()
    {
        _connection = new ConnectionManager(_root, "library.db");
        new MediaLibraryUpdater(_connection).Initialize();
        _scanner = new MediaLibraryScanner(_connection, null!);
    }

    private List<SongModel> Songs(string folder)
    {
        using var session = _connection.Connect();
        // Folders are stored with a trailing separator, so the lookup key carries one too.
        return new SongsRepository(session).GetAllByFolder(folder + Path.DirectorySeparatorChar);
    }

    // Scans from a thread without synchronization context (as a timer would) and waits for the end.
    private void Scan(string folder)
    {
        _scanner.EnqueueFolder(folder);
        ServicesTestFiles.OnPlainThread(() => { _scanner.StartScan(); return 0; });
        // SpinUntil polls IsRunning for up to 10 s and returns false on timeout, which fails the
        // assert.
        Assert.True(SpinWait.SpinUntil(() => !_scanner.IsRunning, 10000));
    }

    private string NewMusicFolder()
    {
        var music = Path.Combine(_root, "music");
        Directory.CreateDirectory(music);
        // One file is tagged with artist and title, one is untagged but named Artist - Title, and
        // one has neither.
        ServicesTestFiles.WriteWav(music, "a.wav", "Queen", "Bohemian");
        ServicesTestFiles.WriteWav(music, "Abba - Waterloo.wav");
        ServicesTestFiles.WriteWav(music, "c.wav");
        // InitialScan runs off the test thread, like the folder scan after it.
        ServicesTestFiles.OnPlainThread(() => { _scanner.InitialScan(); return 0; });
        Scan(music);
        return music;
    }

    [Fact]
    public void Scan_StoresFolderSongs_AndRescanShowsAddedDeletedAndRewrittenFiles()
    {
        var music = NewMusicFolder();
        var songs = Songs(music);
        Assert.Equal(3, songs.Count);
        Assert.Equal("Queen", songs.Single(x => x.Path.EndsWith("a.wav")).Artist);
        // The untagged file's title comes from the part of its name after the dash.
        Assert.Equal("Waterloo", songs.Single(x => x.Path.EndsWith("Waterloo.wav")).Title);

        ServicesTestFiles.WriteWav(music, "d.wav");
        File.Delete(Path.Combine(music, "c.wav"));
        // Rewriting a.wav with a new title and four tenths of a second instead of two changes its
        // size as well as its tags.
        ServicesTestFiles.WriteWav(music, "a.wav", "Queen", "Rewritten", tenthsOfSecond: 4);
        // The folder was scanned moments ago: its scan date is moved back as if time had passed.
        using (var session = _connection.Connect())
        {
            new FoldersRepository(session).UpsertScanData(new FolderModel { Path = music + Path.DirectorySeparatorChar, LastScanDate = DateTime.Now.AddHours(-1) });
        }
        Scan(music);

        songs = Songs(music);
        // Ordinal order puts the uppercase A of Abba before a.wav.
        Assert.Equal(new[] { "Abba - Waterloo.wav", "a.wav", "d.wav" }, songs.Select(x => Path.GetFileName(x.Path)).Order(StringComparer.Ordinal));
        Assert.Equal("Rewritten", songs.Single(x => x.Path.EndsWith("a.wav")).Title);
    }

    [Fact]
    public void RandomPicks_GoThroughEverySongBeforeRepeating_AndPlayCountRises()
    {
        var music = NewMusicFolder();

        // Three picks from three songs must hit each song once.
        var picks = Enumerable.Range(0, 3).Select(_ => _scanner.GetRandomFileFromLibraryFolder(music)).ToList();
        Assert.Equal(Songs(music).Select(x => x.Path).Order(), picks.Order());
        // A fourth pick still returns a song, so the cycle starts over rather than running out.
        Assert.NotNull(_scanner.GetRandomFileFromLibraryFolder(music));

        Assert.True(_scanner.RegisterSongPlayed(picks[0], DateTime.Now));
        // RegisterSongPlayed returns true, and after one registration the stored play count is 1.
        Assert.Equal(1, Songs(music).Single(x => x.Path == picks[0]).PlayCount);
    }

    [Fact]
    public void StoppedScan_NotYetEnded_NeitherCancelsImports_NorLetsASecondScanStart()
    {
        var music = NewMusicFolder();
        // A file in a folder the scan was not asked to cover.
        var song = ServicesTestFiles.WriteWav(Directory.CreateDirectory(Path.Combine(_root, "new")).FullName, "e.wav");
        // The stopped scan's continuation is posted to a context that doesn't run it yet.
        void OnHeldContext(Action action) => ServicesTestFiles.OnPlainThread(() =>
        {
            SynchronizationContext.SetSynchronizationContext(new ServicesTestFiles.HeldContext());
            action();
            return 0;
        });

        // Start and stop run on a thread whose posted work is held, so the stopped scan has not
        // finished when ImportFiles runs.
        OnHeldContext(() => { _scanner.EnqueueFolder(music); _scanner.StartScan(); _scanner.StopScan(); });
        // ImportFiles returns a dictionary keyed by imported path; the new file's key shows the
        // stop did not cancel the import.
        Assert.Equal(new[] { song }, _scanner.ImportFiles(new List<string> { song }).Keys);

        OnHeldContext(() => { _scanner.EnqueueFolder(music); _scanner.StartScan(); });
        // IsRunning stays false: the second StartScan does not begin while the stopped scan is
        // still pending.
        Assert.False(_scanner.IsRunning);
    }

    [Fact]
    public void ImportFromJsonLibrary_AddsFoldersAndSongs()
    {
        var old = Path.Combine(_root, "old");
        var json = Path.Combine(_root, "library.json");
        // A JSON library with one folder entry: its path, its last scan date and two file paths,
        // none of which exist.
        File.WriteAllText(json, Newtonsoft.Json.JsonConvert.SerializeObject(new Dictionary<string, object>
        {
            ["x"] = new { DirectoryPath = old, LastScanDate = new DateTime(2020, 1, 2), Files = new[] { Path.Combine(old, "1.mp3"), Path.Combine(old, "2.mp3") } }
        }));

        _scanner.ImportFromJsonLibrary(json);

        using var session = _connection.Connect();
        // The folder keeps its saved scan date and gains a trailing separator.
        Assert.Contains(new FoldersRepository(session).GetAll(), x => x.Path == old + Path.DirectorySeparatorChar && x.LastScanDate == new DateTime(2020, 1, 2));
        Assert.Equal(2, Songs(old).Count);
    }
}
