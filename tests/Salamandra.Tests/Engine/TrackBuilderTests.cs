/*
 * Checks TrackBuilder's three ways of creating tracks: from a path, from a playlist entry and from
 * a scheduled event. For paths, marker names and extensions choose the track class and its
 * friendly name. Entries and events add a name and a duration, which the builder reads from fields
 * or from a "*seconds" suffix.
 */
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Events;
using Salamandra.Engine.Domain.Tracks;
using Salamandra.Engine.Services;
using Xunit;

namespace Salamandra.Tests.Engine;

public class TrackBuilderTests
{
    /// <summary>
    /// In the "x." rows only the marker after the dot matters. ".satellite" is line in 1, while
    /// ".satellite2" and "1.linein" are line in 2. A pause takes its seconds from the number before
    /// the dot. File tracks are named by the file name without folder or extension. An unknown
    /// extension keeps the full path as its name.
    /// </summary>
    [Theory]
    [InlineData("specialtrack.time", "TimeAnnouncementTrack", "Time announcement")]
    [InlineData("x.temperature", "TemperatureAnnouncementTrack", "(Current) temperature announcement")]
    [InlineData("x.humidity", "HumidityAnnouncementTrack", "(Current) humidity announcement")]
    [InlineData("commandtrack.start", "StartPlaybackTrack", "Start playback")]
    [InlineData("commandtrack.stop", "StopPlaybackTrack", "Stop playback")]
    [InlineData("x.sweepersenable", "ToggleSweepersTrack", "Enable sweepers")]
    [InlineData("x.sweepersdisable", "ToggleSweepersTrack", "Disable sweepers")]
    [InlineData("x.silencedetectenable", "ToggleSilenceDetectorTrack", "Enable silence detection")]
    [InlineData("x.silencedetectdisable", "ToggleSilenceDetectorTrack", "Disable silence detection")]
    [InlineData("x.satellite", "LineInTrack", "Line In #1")]
    [InlineData("x.satellite2", "LineInTrack", "Line In #2")]
    [InlineData("1.linein", "LineInTrack", "Line In #2")]
    [InlineData("30.pause", "SilencePauseTrack", "Silence pause - 30 Seconds")]
    [InlineData("/m/jingles.dir", "RandomFileTrack", "jingles")]
    [InlineData("/p/hits.rot", "RotationTrack", "hits")]
    [InlineData("/p/block.seq", "SequentialTrack", "block")]
    [InlineData("/p/show.lst", "PlaylistFileTrack", "show")]
    [InlineData("/p/week.sche", "ScheduleFileTrack", "week")]
    [InlineData("Stream.stream", "AudioWebTrack", "Stream")]
    [InlineData("/m/song.mp3", "AudioFileTrack", "song")]
    [InlineData("/d/notes.txt", "TextFileTrack", "notes")]
    [InlineData("/d/page.html", "WebPageFileTrack", "page")]
    [InlineData("/d/tool.exe", "ExecutableFileTrack", "tool")]
    [InlineData("/d/file.xyz", "UnknownFileTrack", "/d/file.xyz")]
    public void CreateTrackFromPath_MakesTheTrackOfEachMarker_WithItsFriendlyName(string path, string type, string name)
    {
        var track = new TrackBuilder().CreateTrackFromPath(path);

        // The type is compared by class name, so each row can name its class as a string.
        Assert.Equal(type, track.GetType().Name);
        Assert.Equal(name, track.FriendlyName);
    }

    [Fact]
    public void CreateTrackFromPath_KeepsTheFolderAndTheStreamAddress()
    {
        var builder = new TrackBuilder();

        // A .dir marker becomes its folder path with a trailing separator, and a .stream marker
        // loses its extension.
        Assert.Equal("/m/jingles/", ((SingleFileTrack)builder.CreateTrackFromPath("/m/jingles.dir")).Filename);
        Assert.Equal("http://h/Stream", ((SingleFileTrack)builder.CreateTrackFromPath("http://h/Stream.stream")).Filename);
    }

    [Fact]
    public void CreateTrackFromPlaylistEntry_TakesTheEntryNameAndDuration()
    {
        var builder = new TrackBuilder();

        var web = builder.CreateTrackFromPlaylistEntry(new PlaylistEntryInfo { Filename = "Radio.stream", FriendlyName = "My radio", Duration = TimeSpan.FromMinutes(3) });
        Assert.IsType<AudioWebTrack>(web);
        // The entry's own name and duration are used as given.
        Assert.Equal(("My radio", TimeSpan.FromMinutes(3)), (web.FriendlyName, web.Duration!.Value));

        var song = builder.CreateTrackFromPlaylistEntry(new PlaylistEntryInfo { Filename = "/m/song.mp3", FriendlyName = "Song", Duration = TimeSpan.Zero });
        // A zero duration becomes null, just as -1 does in an LST file.
        Assert.Equal(("Song", (TimeSpan?)null), (song.FriendlyName, song.Duration));
    }

    [Fact]
    public void CreateTrackFromScheduledEvent_ReadsDurationsAndCustomNames()
    {
        var builder = new TrackBuilder();

        // "*120" is removed from the address and becomes a duration of 120 seconds.
        var web = builder.CreateTrackFromScheduledEvent(new ScheduledEvent { TrackScheduleType = TrackScheduleType.AudioWebTrack, Filename = "http://h/s*120" });
        Assert.Equal(("http://h/s", TimeSpan.FromSeconds(120)), (((AudioWebTrack)web).Filename, web.Duration!.Value));

        var lineIn = builder.CreateTrackFromScheduledEvent(new ScheduledEvent { TrackScheduleType = TrackScheduleType.LineInTrack, Filename = "1.linein*600", UseCustomFriendlyName = true, FriendlyName = "Network news" });
        // "1.linein" selects the second input. With UseCustomFriendlyName set, the custom name
        // replaces both the track name and the list name.
        Assert.Equal((InputDeviceType.LineInTwo, "Network news", "Network news"), (((LineInTrack)lineIn).InputDeviceType, lineIn.FriendlyName, lineIn.ListFriendlyName));

        // The enable event type alone is enough to build the track; no file name is needed.
        Assert.IsType<ToggleSilenceDetectorTrack>(builder.CreateTrackFromScheduledEvent(new ScheduledEvent { TrackScheduleType = TrackScheduleType.ToggleSilenceDetectorTrackEnable }));
    }
}
