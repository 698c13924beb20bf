/*
 * Reads song tags with SongTagsReader and TrackTagsReaderService. Tags written into a file take
 * precedence over its name, while an untagged file named Artist - Title gets both from its name
 * and is marked as inferred. The service reads queued files on a worker thread and raises
 * TagsReaded, then StoppedWorking. The last test holds the posted TagsReaded on a HeldContext and
 * runs it after the only handler has been removed.
 */
using Salamandra.DataAccess.Services;
using Salamandra.Engine.Domain;
using Salamandra.Engine.Events;
using Salamandra.Engine.Services;
using Xunit;

namespace Salamandra.Tests.Services;

public class TagsTests
{
    private readonly string _root = ServicesTestFiles.NewTempFolder();

    [Fact]
    public void ReadTagsWithPattern_KeepsFileTags_AndFillsEmptyOnesFromArtistTitleName()
    {
        var tagged = ServicesTestFiles.WriteWav(_root, "Wrong - Name.wav", "Queen", "Bohemian");
        var untagged = ServicesTestFiles.WriteWav(_root, "Abba - Waterloo.wav");

        var fromTags = SongTagsReader.ReadTagsWithPattern(tagged, false);
        var fromName = SongTagsReader.ReadTagsWithPattern(untagged, false);

        // The name Wrong - Name is ignored because the file carries its own tags.
        Assert.Equal(("Queen", "Bohemian", false), (fromTags.Artist, fromTags.Title, fromTags.ArtistInferred));
        Assert.Equal(("Abba", "Waterloo", true, true), (fromName.Artist, fromName.Title, fromName.ArtistInferred, fromName.TitleInferred));
        // 0.2 s of audio: 1600 bytes per tenth at 8000 16-bit mono samples a second, times the
        // default two tenths.
        Assert.Equal(0.2, fromName.Length, 2);
    }

    [Fact]
    public void QueuedTracks_ComeBackThroughTagsReaded()
    {
        var connection = new ConnectionManager(_root, "library.db");
        new MediaLibraryUpdater(connection).Initialize();
        var files = new List<string>
        {
            ServicesTestFiles.WriteWav(_root, "a.wav", "Queen", "Bohemian"),
            ServicesTestFiles.WriteWav(_root, "Abba - Waterloo.wav")
        };
        var received = new Dictionary<string, SongTagsInfo>();
        // done is set by StoppedWorking, which the test waits on for up to 10 s.
        using var done = new ManualResetEventSlim();

        // Created off the test's synchronization context, so the events come on a worker thread.
        var service = ServicesTestFiles.OnPlainThread(() => new TrackTagsReaderService(new MediaLibraryScanner(connection, null!)));
        // received is filled on the worker thread but read only after done.Wait returns, which
        // orders the writes before the reads.
        service.TagsReaded += (s, e) => { foreach (var t in e.FileTags) received[t.Key] = t.Value; };
        service.StoppedWorking += (s, e) => done.Set();
        service.AddTracksToRead(files);
        service.StartWorking();

        Assert.True(done.Wait(10000));
        Assert.Equal("Bohemian", received[files[0]].Title);
        Assert.Equal("Abba", received[files[1]].Artist);
    }

    [Fact]
    public void TagsReaded_PostedToTheContext_DoesNotThrowWhenTheLastHandlerLeftMeanwhile()
    {
        var file = ServicesTestFiles.WriteWav(_root, "a.wav");
        var context = new ServicesTestFiles.HeldContext();
        var service = ServicesTestFiles.OnPlainThread(() =>
        {
            SynchronizationContext.SetSynchronizationContext(context);
            return new TrackTagsReaderService(new MediaLibraryScanner(new ConnectionManager(_root, "library.db"), null!));
        });
        EventHandler<TrackTagsReadedEventArgs> handler = (s, e) => { };
        service.TagsReaded += handler;
        service.AddTracksToRead(new List<string> { file });
        service.StartWorking();

        // TryTake waits up to 10 s for the service to post TagsReaded to the held context.
        Assert.True(context.Posted.TryTake(out var tagsReaded, 10000));
        service.TagsReaded -= handler;
        // The posted callback runs only now, with no handler left; the test passes if it does not
        // throw.
        tagsReaded!();
    }
}
