/*
 * Checks how MultiTrackManager serves the entries of rotation (.rot) and sequential (.seq)
 * playlist files. RefreshTrack loads the entries, GetNextTrack hands out one at a time, and
 * SavePlaylistData writes the position back as the nextindex key. A manager keeps one position per
 * file, shared by every track built from that file, and a new manager starts from the saved value.
 */
using Salamandra.Engine.Domain.Tracks;
using Salamandra.Engine.Services;
using Salamandra.Engine.Services.Loaders.Playlists;
using Xunit;

namespace Salamandra.Tests.Engine;

public class MultiTrackTests
{
    private readonly string _root = EngineTestFiles.NewTempFolder();

    /// <summary>
    /// Writes a three-entry playlist with the given nextindex, in the INI-like format
    /// RotPlaylistLoader reads.
    /// </summary>
    private string WritePlaylist(string name, int nextIndex) => EngineTestFiles.WriteLines(_root, name, "[playlist]",
        "file0=/m/a.mp3", "length0=1000", "file1=/m/b.mp3", "length1=1000", "file2=/m/c.mp3", "length2=1000",
        "numberofentries=3", $"nextindex={nextIndex}");

    [Fact]
    public void RotationTrack_HandsOutEntriesInTurn_AndKeepsItsPositionAcrossRefreshes()
    {
        // nextindex=1, so the first entry served is b, not a.
        var file = WritePlaylist("r.rot", 1);
        var manager = new MultiTrackManager(null!);
        var track = new TrackBuilder().CreateRotationTrack(file);

        manager.RefreshTrack(track);
        Assert.Equal(3, track.Filenames.Count);
        Assert.Equal("/m/b.mp3", manager.GetNextTrack(track).Filename);
        Assert.Equal("/m/c.mp3", manager.GetNextTrack(track).Filename);
        manager.SavePlaylistData(track);
        // After b and c the position has wrapped past the last entry, so 0 is written.
        Assert.Equal(0, LoadNextIndex(file));

        // Another track of the same file shares the position; a new cache starts from the saved one.
        var other = new TrackBuilder().CreateRotationTrack(file);
        manager.RefreshTrack(other);
        // The new track continues from the shared position 0, not from its own start.
        Assert.Equal("/m/a.mp3", manager.GetNextTrack(other).Filename);
        manager.RefreshTrack(track);
        // Refreshing does not reset the shared position: a took index 0, so b follows.
        Assert.Equal("/m/b.mp3", manager.GetNextTrack(track).Filename);
        var restarted = new MultiTrackManager(null!);
        restarted.RefreshTrack(track);
        // The fresh manager reads nextindex 0 from the file. The later in-memory moves were never
        // saved.
        Assert.Equal("/m/a.mp3", restarted.GetNextTrack(track).Filename);

        File.Delete(file);
        manager.RefreshTrack(track);
        // Once the file is gone, a refresh leaves no entries, and the next request returns null.
        Assert.Empty(track.Filenames);
        Assert.Null(manager.GetNextTrack(track));
    }

    [Fact]
    public void SequentialTrack_PlaysItsEntriesInOrderUntilTheLast_AndRestartsOnRefresh()
    {
        // The saved index is 2, but the first asserts show a sequential track still starts at a.
        var file = WritePlaylist("s.seq", 2);
        var manager = new MultiTrackManager(null!);
        var track = (SequentialTrack)new TrackBuilder().CreateTrackFromPath(file);

        manager.RefreshTrack(track);
        Assert.Equal("/m/a.mp3", manager.GetNextTrack(track).Filename);
        Assert.False(track.HasTrackFinished);
        Assert.Equal("/m/b.mp3", manager.GetNextTrack(track).Filename);
        Assert.Equal("/m/c.mp3", manager.GetNextTrack(track).Filename);
        // After the third of three entries, the track reports that it has finished on its last
        // entry.
        Assert.True(track.HasTrackFinished && track.IsLastTrack);

        manager.SavePlaylistData(track);
        // Saving a sequential track leaves the stored nextindex at 2.
        Assert.Equal(2, LoadNextIndex(file));
        manager.RefreshTrack(track);
        Assert.Equal("/m/a.mp3", manager.GetNextTrack(track).Filename);
    }

    private static int LoadNextIndex(string file)
    {
        var loader = new RotPlaylistLoader();
        loader.Load(file);
        return loader.NextIndex;
    }
}
