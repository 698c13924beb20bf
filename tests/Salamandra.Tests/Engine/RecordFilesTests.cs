/*
 * Round-trips the stored records (cartwall groups, sweepers, scheduled events and the blacklist)
 * through their managers and loaders in a temp folder. On load, a list with repeated Ids is
 * renumbered 1, 2, 3 in list order, and display names are derived from the stored data.
 */
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Cartwall;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Events;
using Salamandra.Engine.Domain.Sweepers;
using Salamandra.Engine.Services;
using Salamandra.Engine.Services.Loaders.Playlists;
using Salamandra.Engine.Services.Loaders.Sweepers;
using Salamandra.Engine.Services.Playlists;
using Xunit;

namespace Salamandra.Tests.Engine;

public class RecordFilesTests
{
    private readonly string _root = EngineTestFiles.NewTempFolder();

    [Fact]
    public void Cartwall_SavesAndLoadsGroups_RenumberingDuplicateIds_AndABadFileLeavesNoGroups()
    {
        var file = Path.Combine(_root, "carts.scar");
        var manager = new CartwallManager();
        // Both groups share Id 4, and the first group's two audios share Id 2.
        manager.SwapGroups(new List<CartwallGroup>
        {
            new() { Id = 4, Audios = { new CartwallAudio { Id = 2 }, new CartwallAudio { Id = 2 } } },
            new() { Id = 4, Audios = { new CartwallAudio { Id = 9 } } }
        });
        manager.SaveToFile(file);

        var loaded = new CartwallManager();
        loaded.LoadFromFile(file);
        Assert.Equal(new[] { 1, 2 }, loaded.Groups.Select(x => x.Id));
        // Groups become 1 and 2, and the first group's audios become 1 and 2.
        Assert.Equal(new[] { 1, 2 }, loaded.Groups[0].Audios.Select(x => x.Id));
        // The second group's list has one audio with no duplicate, and its Id 9 is kept.
        Assert.Equal(9, loaded.Groups[1].Audios.Single().Id);

        File.WriteAllText(file, "[ broken");
        // The content is not valid for the loader, so LoadFromFile throws.
        Assert.ThrowsAny<Exception>(() => loaded.LoadFromFile(file));
        // After the failed load no groups remain, not even the ones loaded before.
        Assert.Empty(loaded.Groups);
    }

    [Fact]
    public void Sweepers_SaveAndLoad_RenumberingDuplicateIds_AndNamingTheAudio()
    {
        var file = Path.Combine(_root, "sweepers.json");
        var loader = new SweepersJsonLoader();
        // Both sweepers use Id 5, and the second has no target.
        loader.Save(file, new List<SweeperAudio>
        {
            new() { Id = 5, TargetPath = "/m/a.mp3", TargetPosInSeconds = 12.5, AudioPath = "/s/id1.mp3" },
            new() { Id = 5, AudioPath = "/s/id2.mp3", SweeperAudioType = SweeperAudioType.TimeAnnouncement, Volume = 0.5f }
        });

        var loaded = loader.Load(file);

        Assert.Equal(new[] { 1, 2 }, loaded.Select(x => x.Id));
        // The target and position survive. The audio's display name is its file name, extension
        // included.
        Assert.Equal(("/m/a.mp3", 12.5, "id1.mp3"), (loaded[0].TargetPath, loaded[0].TargetPosInSeconds, loaded[0].AudioPathFriendlyName));
        // A time-announcement sweeper is named by its type rather than by a path, and its volume
        // is kept.
        Assert.Equal(("Time announcement", 0.5f), (loaded[1].AudioPathFriendlyName, loaded[1].Volume));
    }

    [Fact]
    public void Events_SaveAndLoad_RenumberingDuplicateIds_AndNamingLocalizableEvents()
    {
        var file = Path.Combine(_root, "events.json");
        var loader = new EventsJsonLoader();
        // The names "old" on the command and folder events are replaced on load. The audio file
        // event keeps its name "Kept".
        loader.Save(file, new List<ScheduledEvent>
        {
            new() { Id = 3, TrackScheduleType = TrackScheduleType.Command, Filename = "commandtrack.start", FriendlyName = "old" },
            new() { Id = 3, TrackScheduleType = TrackScheduleType.RandomFileTrack, Filename = "/m/jingles/", FriendlyName = "old" },
            new() { Id = 7, TrackScheduleType = TrackScheduleType.AudioFileTrack, Filename = "/m/a.mp3", FriendlyName = "Kept" }
        });

        var loaded = loader.Load(file);

        // The repeated 3 causes the whole list to be renumbered, so the unique 7 also becomes 3.
        Assert.Equal(new[] { 1, 2, 3 }, loaded.Select(x => x.Id));
        // The command gets the same name TrackBuilder gives it. The folder event is named by its
        // last segment, despite the trailing separator.
        Assert.Equal(new[] { "Start playback", "jingles", "Kept" }, loaded.Select(x => x.FriendlyName));
    }

    [Fact]
    public void Blacklist_SavesAndLoads_NullFileGivesAnEmptyOne()
    {
        var file = Path.Combine(_root, BlacklistInfoLoader.DefaultFilename);
        var loader = new BlacklistInfoLoader();

        loader.Save(file, new BlacklistInfo());
        Assert.NotNull(loader.Load(file));

        File.WriteAllText(file, "null");
        // A file holding JSON null still loads as an object, not as null.
        Assert.NotNull(loader.Load(file));
    }
}
