/*
 * Exercises PlaylistManager and ScheduleManager directly, with no player or audio device. The
 * playlist tests build tracks from file paths that need not exist. They use Start to mark a track
 * as begun, then check what NextTrack and the track order become under each PlaylistMode. Other
 * tests save and reload a playlist, and check that two inputs are refused with their own
 * exceptions. The schedule tests check which event dates are listed and which expired events are
 * dropped for given times.
 */
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Events;
using Salamandra.Engine.Domain.Tracks;
using Salamandra.Engine.Exceptions;
using Salamandra.Engine.Services;
using Xunit;

namespace Salamandra.Tests.Player;

public class PlaylistAndScheduleTests
{
    private static PlaylistManager Playlist(PlaylistMode mode, params string[] names)
    {
        var playlist = new PlaylistManager(new TrackBuilder()) { PlaylistMode = mode };
        // The .wav files are never created; tracks are built from the paths alone.
        playlist.AddTracks(names.Select(x => new TrackBuilder().CreateTrackFromPath(x + ".wav")));
        return playlist;
    }

    private static string[] Names(PlaylistManager p) => p.Tracks.Select(x => x.FriendlyName).ToArray();

    private static void Start(PlaylistManager p, BaseTrack track)
    {
        // What CompletePlayer does with a track it starts from the playlist.
        p.CurrentTrack = track;
        p.SetAsLastTrack(track);
        // Starting passes false; the Sequential test shows that true restarts from the top
        // instead.
        p.UpdateNextTrack(false);
    }

    [Fact]
    public void SequentialEndsAfterTheLastTrackAndRestartsFromTheTop()
    {
        var p = Playlist(PlaylistMode.Sequential, "a", "b");
        Start(p, p.Tracks[1]);
        // Sequential has nothing to follow the last track.
        Assert.Null(p.NextTrack);

        // Passing true moves NextTrack back to the first track.
        p.UpdateNextTrack(true);
        Assert.Equal("a", p.NextTrack?.FriendlyName);
    }

    [Fact]
    public void LoopWrapsToTheFirstTrack()
    {
        var p = Playlist(PlaylistMode.Loop, "a", "b");
        Start(p, p.Tracks[1]);
        Assert.Equal("a", p.NextTrack?.FriendlyName);
    }

    [Fact]
    public void RotationMovesTheStartedTrackToTheEnd()
    {
        var p = Playlist(PlaylistMode.Rotation, "a", "b", "c");
        // Starting the first track moves it to the end, so the next one is the new first track.
        Start(p, p.Tracks[0]);
        Assert.Equal(new[] { "b", "c", "a" }, Names(p));
        Assert.Equal("b", p.NextTrack?.FriendlyName);
    }

    [Fact]
    public void SavedPlaylistLoadsBackWithItsMarkersAndStreams()
    {
        // Each call gives a fresh folder under the shared root that ServicesTestFiles removes at
        // process exit.
        var dir = Services.ServicesTestFiles.NewTempFolder();
        var file = Path.Combine(dir, "list.lst");
        var builder = new TrackBuilder();
        var p = new PlaylistManager(builder);
        // song.wav is never written; only its path is saved and restored.
        p.AddTracks(new BaseTrack[]
        {
            builder.CreateTrackFromPath(Path.Combine(dir, "song.wav")), builder.CreateStopPlaybackTrack(),
            builder.CreateSilencePauseTrack(5), builder.CreateAudioWebTrack("http://127.0.0.1/radio", TimeSpan.FromSeconds(60))
        });
        p.SavePlaylist(file);

        var loaded = new PlaylistManager(builder);
        loaded.LoadPlaylist(file);

        // The four tracks must come back in order, each with its own type, and with the duration
        // or address it was saved with.
        Assert.Collection(loaded.Tracks,
            x => Assert.Equal(Path.Combine(dir, "song.wav"), Assert.IsType<AudioFileTrack>(x).Filename),
            x => Assert.IsType<StopPlaybackTrack>(x),
            x => Assert.Equal(TimeSpan.FromSeconds(5), Assert.IsType<SilencePauseTrack>(x).Duration),
            x => Assert.Equal(("http://127.0.0.1/radio", TimeSpan.FromSeconds(60)), (Assert.IsType<AudioWebTrack>(x).Filename, x.Duration!.Value)));
        // A freshly loaded playlist counts as having no unsaved changes.
        Assert.False(loaded.HasUnsavedChanges);
        Directory.Delete(dir, true);
    }

    [Fact]
    public void PlaylistThatNamesItselfIsRefused()
    {
        var file = Path.Combine(Services.ServicesTestFiles.NewTempFolder(), "self.lst");
        // Writes a playlist file whose one entry is its own path.
        File.WriteAllText(file, $"1\n-1\t{file}");

        var ex = Assert.Throws<PlaylistRecursiveException>(() => new PlaylistManager(new TrackBuilder()).LoadPlaylist(file));
        // The exception carries the path of the file that refers to itself.
        Assert.Equal(file, ex.Filename);
    }

    [Fact]
    public void WholeDriveIsRefusedAsRandomTrack()
    {
        // The root of the drive holding the temp folder, such as C:\ on Windows or / elsewhere.
        Assert.Throws<PlaylistRandomTrackException>(() => new PlaylistManager(new TrackBuilder()).CreateRandomTrack(Path.GetPathRoot(Path.GetTempPath())!));
    }

    [Fact]
    public void MonthlyEventOnTheLastDayComesOnTheLastDayOfEachMonth()
    {
        var schedule = new ScheduleManager(new TrackBuilder());
        schedule.SetEvents(new List<ScheduledEvent>
        {
            new() { Id = 1, Filename = "a.wav", StartingDateTime = new DateTime(2020, 1, 10, 8, 30, 0), UseAnyMonth = true, UseAnyYear = true, StartingDayType = ScheduledEventDayType.LastDayOfMonth }
        });

        // Takes the first leap year among the four years after this one, so a 29 February can be
        // checked.
        var leap = Enumerable.Range(DateTime.Now.Year + 1, 4).First(DateTime.IsLeapYear);
        // Listed from 29 February, the upcoming dates include the last day of January and of
        // February, at the event's 08:30.
        schedule.UpdateUpcomingEvents(new DateTime(leap, 2, 29));

        Assert.Contains(schedule.UpcomingEvents, x => x.StartDateTime == new DateTime(leap, 1, 31, 8, 30, 0));
        Assert.Contains(schedule.UpcomingEvents, x => x.StartDateTime == new DateTime(leap, 2, 29, 8, 30, 0));
        // No listed date before the 28th means the 10th from the starting date is not used as the
        // day.
        Assert.DoesNotContain(schedule.UpcomingEvents, x => x.StartDateTime.Day < 28);
    }

    [Fact]
    public void EventPastItsExpirationIsDropped()
    {
        // One minute ahead, so the event is still valid when it is listed.
        var at = DateTime.Now.AddMinutes(1);
        var schedule = new ScheduleManager(new TrackBuilder());
        schedule.SetEvents(new List<ScheduledEvent>
        {
            new() { Id = 1, Filename = "a.wav", StartingDateTime = at, UseExpirationDateTime = true, ExpirationDateTime = at.AddSeconds(30) }
        });

        // At 31 s past its start, one second after expiry, GetDueTrack returns no track and the
        // event also leaves the upcoming list.
        Assert.Null(schedule.GetDueTrack(at.AddSeconds(31)));
        Assert.Empty(schedule.UpcomingEvents);
    }

    [Fact]
    public void EventWhoseExpirationHasPassedIsNotListed()
    {
        var now = DateTime.Now;
        var schedule = new ScheduleManager(new TrackBuilder());
        schedule.SetEvents(new List<ScheduledEvent>
        {
            new() { Id = 1, Filename = "a.wav", StartingDateTime = now.AddHours(1), UseExpirationDateTime = true, ExpirationDateTime = now.AddMinutes(-1) },
            new() { Id = 2, Filename = "b.wav", StartingDateTime = now.AddHours(1), UseExpirationDateTime = true, ExpirationDateTime = now.AddMinutes(1) }
        });
        // Event 1 had already expired when set, so only event 2 is listed.
        Assert.Equal(2, schedule.UpcomingEvents.Single().ScheduledEvent.Id);

        // Two minutes on, event 2's expiry has passed too, even though its start, an hour away,
        // has not come.
        schedule.UpdateUpcomingEvents(now.AddMinutes(2));
        Assert.Empty(schedule.UpcomingEvents);
    }
}
