/*
 * Drives a whole CompletePlayer end to end through PlayerHarness. Each test writes short WAV files
 * or marker paths into the harness's temp folder, adds them to the playlist and starts playback on
 * the harness's UI thread. It then polls the player's state through Get and WaitFor until a
 * condition holds or the timeout passes. Every read and command goes through that one thread, so
 * assertions see the player as its own thread does, and PlayedNames gives the order in which
 * CurrentPlayingTrack changed. Real audio plays: tracks of a fraction of a second keep tests
 * short, and five-second tracks are still playing when the test acts.
 */
using Xunit;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Events;
using Salamandra.Engine.Services.Playlists;
using Salamandra.Services.Players;

namespace Salamandra.Tests.Player;

public class CompletePlayerTests
{
    [Fact]
    public void TwoFilesPlayInTurnStopAtTheEndAndLogOneLineEach()
    {
        // Logging is on only here, so the logs folder under the temp folder receives the file that
        // the end of the test reads.
        using var h = new PlayerHarness(logging: true);
        h.Load(h.Wav("alpha", 0.4), h.Wav("beta", 0.4));
        h.Start();

        // WaitFor polls every 20 ms for up to its default 5000 ms; two 0.4 s tracks end well
        // inside that.
        Assert.True(h.WaitFor(p => !p.IsPlaying));
        Assert.Equal(new[] { "alpha", "beta" }, h.PlayedNames());
        // Stopped at the end, the list starts over from the top.
        Assert.Equal("alpha", h.Get(p => p.PlaylistManager.NextTrack?.FriendlyName));

        // Single also asserts that the run produced exactly one log file in the folder the harness
        // configured.
        var file = Directory.GetFiles(Path.Combine(h.Dir, "logs")).Single();
        // FileShare.ReadWrite lets the file be opened while the logger may still have it open for
        // writing.
        using var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        // Splitting on '\n' and trimming each line's end also drops a '\r' from Windows line
        // endings, so EndsWith below matches either style.
        var lines = reader.ReadToEnd().Split('\n').Select(x => x.TrimEnd()).ToList();
        // Assert.Single requires exactly one line per track ending in the Player tag and its name;
        // a second line for the same track would fail.
        Assert.Single(lines, x => x.EndsWith("[Player] alpha"));
        Assert.Single(lines, x => x.EndsWith("[Player] beta"));
    }

    [Fact]
    public void NextSkipsToTheFollowingTrack()
    {
        using var h = new PlayerHarness();
        h.Load(h.Wav("long", 5), h.Wav("short", 0.3));
        h.Start();
        // The 200 ms pause lets the five-second track get under way before Next is issued.
        Thread.Sleep(200);

        // Commands run on the UI thread, as a button press would run them.
        h.Ui.Run(() => h.Player.NextTrackCommand.Execute(null));

        Assert.Equal("short", h.Get(p => p.CurrentPlayingTrack?.FriendlyName));
        // After the skip only the 0.3 s track is left, so playback should end within the 2000 ms
        // wait.
        Assert.True(h.WaitFor(p => !p.IsPlaying, 2000));
    }

    [Fact]
    public void PlayingTheSelectedTrackWhilePlayingStopsTheCurrentOne()
    {
        using var h = new PlayerHarness();
        h.Load(h.Wav("long", 5), h.Wav("picked", 5));
        h.Start();

        // A PlayerViewModel wrapping the same player, with the second track selected, runs the
        // double-click command as the playlist view would.
        h.Ui.Run(() => new ViewModel.PlayerViewModel(h.Player) { SelectedTrack = h.Playlist.Tracks[1] }.SelectedTrackDoubleClickCommand.Execute(null));

        Assert.Equal("picked", h.Get(p => p.CurrentPlayingTrack?.FriendlyName));
        // Waits up to 3 s for the engine to hold a single stream, so the first track does not keep
        // playing beside the picked one.
        Assert.True(h.WaitFor(p => p.SoundEngine.SoundStreams.Count == 1, 3000));
    }

    [Fact]
    public void VolumeHoldsForTheTracksThatFollow()
    {
        using var h = new PlayerHarness();
        // The view model is created before loading, so its Volume setter is in place before either
        // track starts.
        var player = h.Ui.Run(() => new ViewModel.PlayerViewModel(h.Player));
        h.Load(h.Wav("first", 0.4), h.Wav("second", 3));
        h.Start();
        // Volume is set while the 0.4 s first track plays, but the level is checked on the second
        // track, so the setting must carry over.
        h.Ui.Run(() => player.Volume = 0.5);

        // Position > 0.2 makes sure the second track has been playing for a moment before its
        // level is read.
        Assert.True(h.WaitFor(p => p.CurrentPlayingTrack?.FriendlyName == "second" && p.Position > 0.2, 3000));
        // The loudest of a few reads (a short block of the clock may read 0): a 0.5 tone at 0.5 volume is about 8192.
        var level = Enumerable.Range(0, 5).Max(_ => { Thread.Sleep(20); return h.Get(p => p.SoundEngine.MixerStream.LevelLeft); });
        // The range leaves room for metering error around the expected level while ruling out full
        // volume, where a 0.5 tone reads about 16384.
        Assert.InRange(level, 4000, 10000);
    }

    [Fact]
    public void StopAfterCurrentStopsWhenTheTrackEnds()
    {
        using var h = new PlayerHarness();
        h.Load(h.Wav("first", 0.4), h.Wav("second", 0.4));
        h.Start();
        // The toggle is set right after the start, while the first 0.4 s track is playing.
        h.Ui.Run(() => h.Player.ToggleStopAfterCurrentTrackCommand.Execute(null));

        Assert.True(h.WaitFor(p => !p.IsPlaying));
        Assert.Equal(new[] { "first" }, h.PlayedNames());
        // The flag reads false after the stop, so it covers one stop and does not stay set.
        Assert.False(h.Get(p => p.StopAfterCurrentTrack));
    }

    [Fact]
    public void DeleteModeRemovesEachTrackOncePlayed()
    {
        using var h = new PlayerHarness();
        h.Load(h.Wav("one", 0.3), h.Wav("two", 0.3));
        // Delete mode is enabled before playback starts so the first track is already affected.
        h.Ui.Run(() => h.Player.EnableDeleteMode = true);
        h.Start();

        Assert.True(h.WaitFor(p => p.CurrentPlayingTrack?.FriendlyName == "two"));
        // Once the second track is current, the first has already been removed from the playlist.
        Assert.Equal(new[] { "two" }, h.Get(p => p.PlaylistManager.Tracks.Select(x => x.FriendlyName).ToArray()));
        Assert.True(h.WaitFor(p => !p.IsPlaying));
        // After the last track ends the playlist is empty, the second track removed as well.
        Assert.Empty(h.Get(p => p.PlaylistManager.Tracks.ToArray()));
    }

    [Fact]
    public void PauseHoldsThePosition()
    {
        using var h = new PlayerHarness();
        h.Load(h.Wav("song", 2));
        h.Start();
        // At 300 ms into a two-second track the position is well past zero.
        Thread.Sleep(300);
        // Reads the position of the stream the player is using, picked by SoundStreamIndex.
        Func<CompletePlayer, double> position = p => p.SoundEngine.SoundStreams[p.SoundStreamIndex].Position;

        h.Ui.Run(() => h.Player.TogglePauseCommand.Execute(null));
        var held = h.Get(position);
        Thread.Sleep(400);

        Assert.True(h.Get(p => p.IsPaused));
        // Precision 2 compares to two decimal places, so a position that kept moving for 400 ms
        // would fail.
        Assert.Equal(held, h.Get(position), 2);
        h.Ui.Run(() => h.Player.TogglePauseCommand.Execute(null));
        // After resuming, the position must pass the held one by more than 0.1 s within 2 s.
        Assert.True(h.WaitFor(p => position(p) > held + 0.1, 2000));
    }

    [Fact]
    public void StopMarkerStopsPlayback()
    {
        using var h = new PlayerHarness();
        // The .stop path is never written to disk; the test expects it to act as a stop marker
        // between the two tracks.
        h.Load(h.Wav("before", 0.3), Path.Combine(h.Dir, "end.stop"), h.Wav("after", 0.3));
        h.Start();

        Assert.True(h.WaitFor(p => !p.IsPlaying));
        Assert.DoesNotContain("after", h.PlayedNames());
        // NextTrack already points past the marker, so starting again resumes with the following
        // track.
        Assert.Equal("after", h.Get(p => p.PlaylistManager.NextTrack?.FriendlyName));
    }

    [Fact]
    public void CommandTracksRaiseTheirEvents()
    {
        using var h = new PlayerHarness();
        var raised = new List<string>();
        // Handlers are attached on the UI thread and raised is read there too through Get, so the
        // list needs no lock.
        h.Ui.Run(() =>
        {
            h.Player.PlayingToggleSweepersTrack += (s, e) => raised.Add($"sweepers {e.TargetState}");
            h.Player.PlayingToggleSilenceDetectorTrack += (s, e) => raised.Add($"silence {e.TargetState}");
            h.Player.PlayingScheduleFileTrack += (s, e) => raised.Add($"schedule {Path.GetFileName(e.ScheduleFileTrack.Filename)}");
            h.Player.PlayingPlaylistFileTrack += (s, e) => raised.Add($"playlist {Path.GetFileName(e.PlaylistFileTrack.Filename)}");
        });
        // Four marker paths, none written to disk, each expected to raise one of the events above,
        // in playlist order.
        h.Load(Path.Combine(h.Dir, "x.sweepersenable"), Path.Combine(h.Dir, "x.silencedetectdisable"),
            Path.Combine(h.Dir, "week.sche"), Path.Combine(h.Dir, "next.lst"));
        h.Start();

        // The enable marker gives a TargetState of True and the disable marker False.
        Assert.Equal(new[] { "sweepers True", "silence False", "schedule week.sche", "playlist next.lst" }, h.Get(p => raised.ToArray()));
        // The playlist's subscriber takes over from here.
        Assert.Equal(TrackPlayerState.Loading, h.Get(p => p.PlaybackState));
    }

    [Fact]
    public void SilenceDetectorSkipsASilentFile()
    {
        using var h = new PlayerHarness();
        // A four-second silent file comes before a short tone; without the detector the loud track
        // would not start within the 3 s wait.
        h.Load(h.Wav("quiet", 4, silent: true), h.Wav("loud", 0.3));
        var actioned = false;
        h.Ui.Run(() =>
        {
            // A 0.3 s threshold lets the detector act long before the four-second silent file
            // would end on its own.
            h.Player.SoundEngine.SilenceDetectionSeconds = 0.3;
            h.Player.SoundEngine.EnableSilenceDetector = true;
            h.Player.SilenceDetectorActioned += (s, e) => actioned = true;
        });
        h.Start();

        Assert.True(h.WaitFor(p => p.CurrentPlayingTrack?.FriendlyName == "loud", 3000));
        // actioned is written in a handler and read through Get, both on the UI thread.
        Assert.True(h.Get(p => actioned));
    }

    [Fact]
    public void TemperatureAnnouncementPlaysNoClipWhileNoWeatherWasRead()
    {
        using var h = new PlayerHarness();
        // The temperature folder holds a single clip, moved in from a WAV the harness wrote.
        var clips = Directory.CreateDirectory(Path.Combine(h.Dir, "temperature")).FullName;
        File.Move(h.Wav("TMP000", 0.3), Path.Combine(clips, "TMP000.wav"));
        var played = new List<string>();
        h.Ui.Run(() =>
        {
            h.Player.FileTypeManager.TemperatureAnnouncementFolderPath = clips;
            // PlayingAudio records the file name of each audio file the player starts,
            // announcement clips included.
            h.Player.PlayingAudio += (s, e) => played.Add(Path.GetFileName(e.Filename));
        });
        // now.temperature is never written; it is added as a marker ahead of after.wav.
        h.Load(Path.Combine(h.Dir, "now.temperature"), h.Wav("after", 0.3));
        h.Start();

        Assert.True(h.WaitFor(p => !p.IsPlaying));
        Assert.Equal(new[] { "after.wav" }, h.Get(p => played.ToArray()));
    }

    [Fact]
    public void DueEventIsListedThenPlaysNext()
    {
        using var h = new PlayerHarness();
        var events = Path.Combine(h.Dir, "events.json");
        // Saves one event due 0.8 s from now into events.json, which the player's ScheduleManager
        // then loads.
        new EventsJsonLoader().Save(events, new List<ScheduledEvent>
        {
            new() { Id = 1, Filename = h.Wav("jingle", 0.3), TrackScheduleType = TrackScheduleType.AudioFileTrack, StartingDateTime = DateTime.Now.AddSeconds(0.8) }
        });
        // The 1.5 s song is still playing when the event falls due.
        h.Load(h.Wav("song", 1.5), h.Wav("later", 0.3));

        h.Ui.Run(() => h.Player.ScheduleManager.LoadEvents(events));
        // Loading alone lists the event as upcoming, before playback starts.
        Assert.Equal(new[] { 1 }, h.Get(p => p.ScheduleManager.UpcomingEvents.Select(x => x.ScheduledEvent.Id).ToArray()));
        h.Start();

        Assert.True(h.WaitFor(p => !p.IsPlaying));
        // The due event is played right after the current song, ahead of the playlist's following
        // track.
        Assert.Equal(new[] { "song", "jingle", "later" }, h.PlayedNames());
        // Once played, the event leaves the upcoming list.
        Assert.Empty(h.Get(p => p.ScheduleManager.UpcomingEvents.ToArray()));
    }
}
