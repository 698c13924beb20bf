/*
 * Plays short generated wave files through the player harness to check timed audio behaviour. The
 * cases are a talk-over voice-over lowering and restoring the main level, a pre-listen that stops
 * on close, carts from a saved cartwall played one at a time, and a looping cart's volume and
 * fade-out. A sweeper firing at its target position completes them. State is read back through
 * h.Get and h.WaitFor, the latter given a limit in milliseconds. Levels come from the left channel
 * of a mixer stream, so the checks use ranges rather than exact values.
 */
using Xunit;
using Salamandra.Audio.Models.Streams;
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Cartwall;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Sweepers;
using Salamandra.Engine.Domain.Tracks;
using Salamandra.Engine.Services;
using Salamandra.Services.Players;
using Salamandra.Tests.Player;
using Salamandra.ViewModel;

namespace Salamandra.Tests.VoiceOver;

/// <summary>
/// Voice-overs, carts, sweepers and pre-listen over the main player built as the program builds it
/// (PlayerHarness), joined as PreListenService joins them (its windows can't be made here).
/// </summary>
public class VoiceOverTests
{
    /// <summary>
    /// In cartwall mode the player type is CustomCart; otherwise the main player's own type is
    /// passed. Every other service is taken from the harness's player.
    /// </summary>
    private static VoiceOverPlayerViewModel VoiceOver(PlayerHarness h, VoiceOverAudio audio, VoiceOverPlayerMode mode)
    {
        var p = h.Player;
        return new VoiceOverPlayerViewModel(audio, mode, mode == VoiceOverPlayerMode.Cartwall ? AudioPlayerType.CustomCart : p.PlayerType, h.Settings,
            p.FileTypeManager, p.MediaLibraryScanner, p.MultiTrackManager, p.TrackBuilder, p.SettingsService, p.DeviceManager);
    }

    /// <summary>
    /// As PreListenService.PlayVoiceOverAudio: talk-over on, and the voice-over's end (or end position) turns it off.
    /// </summary>
    private static VoiceOverPlayerViewModel TalkOver(PlayerHarness h, string file, double endPos) => h.Ui.Run(() =>
    {
        // The default talk-over parameters are used both to switch talk-over on and to switch it
        // off again at the end.
        var talkOver = h.Settings.SoundSettings.TalkOverParameters[TalkOverParameterType.Default];
        h.Player.ToggleTalkOver(talkOver);
        var vm = VoiceOver(h, new VoiceOverAudio(new AudioFileTrack { Filename = file }, 1), VoiceOverPlayerMode.VoiceOver);
        // The IsTalkOverEnabled check keeps the end action from toggling talk-over back on after
        // it has already been turned off.
        vm.SoundEndedAction = () => { if (h.Player.IsTalkOverEnabled) h.Player.ToggleTalkOver(talkOver); };
        // The end position is set before Initialize. The first test passes -1 and expects
        // talk-over to end only with the voice; the second passes 0.3 and expects it to end
        // sooner.
        vm.SoundEndedPos = endPos;
        vm.Initialize();
        return vm;
    });

    [Fact]
    public void VoiceOverDucksTheTrackAndRestoresItAtItsEndOrAtItsEndPosition()
    {
        using var h = new PlayerHarness();
        var talkOver = h.Settings.SoundSettings.TalkOverParameters[TalkOverParameterType.Default];
        // A 0.25 modifier with 0.1 s fades makes the dip deep and quick enough to measure within
        // the sleeps below.
        talkOver.TalkOverModifier = 0.25f;
        talkOver.TalkOverFadeOutSeconds = talkOver.TalkOverFadeInSeconds = 0.1;
        h.Load(h.Wav("song", 8));
        h.Start();
        Thread.Sleep(300);
        // The undimmed level, taken after 300 ms of playback, is the reference for both level
        // checks.
        var full = h.Get(p => p.SoundEngine.MixerStream.LevelLeft);

        var voice = TalkOver(h, h.Wav("voice", 0.8), -1);
        Thread.Sleep(400);
        Assert.True(h.Get(p => p.IsTalkOverEnabled && voice.TrackPlayer.IsPlaying));
        // With talk-over on, the level must fall to at most half the reference and stay above 1,
        // so the track is still heard.
        Assert.InRange(h.Get(p => p.SoundEngine.MixerStream.LevelLeft), 1, full * 0.5);

        // The 0.8 s voice must end within 3 s, and its end has to turn talk-over off.
        Assert.True(h.WaitFor(p => !p.IsTalkOverEnabled && !voice.TrackPlayer.IsPlaying, 3000));
        Thread.Sleep(300);
        // Once the fade back in is over, the level must be within 10 percent of the reference.
        Assert.InRange(h.Get(p => p.SoundEngine.MixerStream.LevelLeft), full * 0.9, full * 1.1);

        // With an end position (0.3 s) the program comes back while the voice still plays.
        var longVoice = TalkOver(h, h.Wav("long voice", 3), 0.3);
        Assert.True(h.WaitFor(p => !p.IsTalkOverEnabled, 1500));
        // A position under 2 s in a 3 s voice shows that the end position, not the end of the
        // voice, turned talk-over off.
        Assert.True(h.Get(p => longVoice.TrackPlayer.IsPlaying && longVoice.TrackPlayer.Position < 2));
        h.Ui.Run(longVoice.Terminate);
    }

    [Fact]
    public void PreListenPlaysAFileAndStopsOnClose()
    {
        using var h = new PlayerHarness();
        var p = h.Player;
        var closed = 0;
        var vm = h.Ui.Run(() =>
        {
            var vm = new PreListenTrackViewModel(new AudioFileTrack { Filename = h.Wav("preview", 3) }, h.Settings, p.FileTypeManager,
                p.MediaLibraryScanner, p.MultiTrackManager, p.TrackBuilder, p.SettingsService, p.DeviceManager);
            // Closing events are counted so the test can check that Terminate raises exactly one.
            vm.Closing += (s, e) => closed++;
            vm.Initialize();
            return vm;
        });

        // Waiting for 0.2 s of position shows playback really started before it is stopped.
        Assert.True(h.WaitFor(_ => vm.TrackPlayer.Position > 0.2, 2000));
        h.Ui.Run(vm.Terminate);

        Assert.Equal(1, closed);
        Assert.False(h.Get(_ => vm.TrackPlayer.IsPlaying));
    }

    [Fact]
    public void CartOfASavedCartwallPlaysAndASecondCartStopsTheFirstOneAtATime()
    {
        using var h = new PlayerHarness();
        // With AllowOneAtTime on, starting a cart is expected to stop any other cart already
        // playing.
        h.Settings.CartwallSettings.AllowOneAtTime = true;
        var file = Path.Combine(h.Dir, "carts.scar");
        var saved = new CartwallManager();
        saved.Groups.Add(new CartwallGroup { Id = 1, Name = "Jingles", Audios = { new CartwallAudio { Id = 1, Name = "a", Filename = h.Wav("a", 3) }, new CartwallAudio { Id = 2, Name = "b", Filename = h.Wav("b", 3) } } });
        // The carts are saved and reloaded, so those played are the ones read from the cartwall
        // file.
        saved.SaveToFile(file);
        var cartwall = new CartwallManager();
        cartwall.LoadFromFile(file);
        var group = cartwall.Groups.Single();

        VoiceOverPlayerViewModel Play(CartwallAudio cart) => h.Ui.Run(() =>
        {
            var vm = VoiceOver(h, cartwall.CreateVoiceOverAudio(group, cart), VoiceOverPlayerMode.Cartwall);
            vm.Initialize();
            return vm;
        });

        var first = Play(group.Audios[0]);
        Assert.True(h.WaitFor(_ => first.TrackPlayer.Position > 0.2, 2000));
        Assert.False(h.Get(_ => Play(group.Audios[0]).TrackPlayer.IsPlaying)); // the same cart again: no repeat

        var second = Play(group.Audios[1]);
        // The first cart is checked right after the second starts, so it must already have
        // stopped.
        Assert.False(h.Get(_ => first.TrackPlayer.IsPlaying));
        Assert.True(h.Get(_ => second.TrackPlayer.IsPlaying));
        h.Ui.Run(second.Terminate);
    }

    [Fact]
    public void LoopingCartKeepsItsVolumeOnEachRound()
    {
        using var h = new PlayerHarness();
        var audio = new VoiceOverAudio(new AudioFileTrack { Filename = h.Wav("loop", 0.4) }, 0.5f) { EnableLoopMode = true };
        var cart = h.Ui.Run(() => { var vm = VoiceOver(h, audio, VoiceOverPlayerMode.Cartwall); vm.Initialize(); return vm; });
        Func<CompletePlayer, int> level = _ => ((SoundStream)cart.TrackPlayer.SoundEngine.MixerStream).LevelLeft;

        // PlayerHistory reaching two entries shows the loop has begun its second round, which is
        // when the volume is measured.
        Assert.True(h.WaitFor(_ => cart.TrackPlayer.PlayerHistory.Count == 2, 3000));
        Thread.Sleep(150);
        Assert.InRange(h.Get(level), 4000, 10000); // a 0.5 tone at 0.5 volume: about 8192 of 32768
        h.Ui.Run(cart.Terminate);
    }

    [Fact]
    public void LoopingCartStoppedWithAFadeIsSilentAndClosedAtTheFadesEnd()
    {
        using var h = new PlayerHarness();
        var audio = new VoiceOverAudio(new AudioFileTrack { Filename = h.Wav("loop", 0.4) }, 1) { EnableLoopMode = true };
        var closed = false;
        var cart = h.Ui.Run(() => { var vm = VoiceOver(h, audio, VoiceOverPlayerMode.Cartwall); vm.Closing += (s, e) => closed = true; vm.Initialize(); return vm; });
        Assert.True(h.WaitFor(_ => cart.TrackPlayer.Position > 0.1, 2000));

        h.Ui.Run(() => cart.StopWithFadeCommand.Execute(null)); // the settings' 1 s fade
        var fade = System.Diagnostics.Stopwatch.StartNew();
        var lateLevel = 0;
        // The loop polls every 20 ms for up to 3 s and stops once Closing has fired. It keeps the
        // loudest level seen after 0.7 s of the fade.
        for (var done = false; !done && fade.Elapsed.TotalSeconds < 3; Thread.Sleep(20))
        {
            var late = fade.Elapsed.TotalSeconds > 0.7;
            (done, var level) = h.Get(_ => (closed, ((SoundStream)cart.TrackPlayer.SoundEngine.MixerStream).LevelLeft));
            if (late) lateLevel = Math.Max(lateLevel, level);
        }

        Assert.True(h.Get(_ => closed));
        // Closing no sooner than 0.8 s shows the cart waits for the fade rather than closing at
        // once.
        Assert.InRange(fade.Elapsed.TotalSeconds, 0.8, 3);
        Assert.InRange(lateLevel, 0, 8000); // full volume is about 16384; past 0.7 s the fade is below 0.3
    }

    [Fact]
    public void SweeperPlaysOverItsTargetAtItsPositionOnlyWhileSweepersAreEnabled()
    {
        using var h = new PlayerHarness();
        var target = h.Wav("target", 1.2);
        var jingle = h.Wav("jingle", 0.5);
        var sweepers = new SweeperManager(h.Player.TrackBuilder) { EnableSweepers = true };
        // The check below expects the played audio to carry UseTalkOverEndPos from this sweeper,
        // with talk-over enabled on it.
        sweepers.Sweepers.Add(new SweeperAudio { Id = 1, TargetPath = target, TargetPosInSeconds = 0.5, AudioPath = jingle, UseTalkOverEndPos = true, TalkOverEndPos = 200 });
        var played = new List<(double Position, VoiceOverPlayerViewModel Voice)>();
        h.Ui.Run(() =>
        {
            // PlayingAudio drives CheckSweepers, and PlayingSweeper plays whatever it finds. Both
            // are wired before the target is loaded, so the first pass is seen.
            h.Player.PlayingAudio += (s, e) => sweepers.CheckSweepers(h.Player.SoundEngine, e);
            sweepers.PlayingSweeper += audio =>
            {
                var vm = VoiceOver(h, audio, VoiceOverPlayerMode.VoiceOver);
                vm.Initialize();
                // The main stream's position is recorded at the moment the sweeper fires.
                played.Add((h.Player.SoundEngine.SoundStreams[h.Player.SoundStreamIndex].Position, vm));
            };
        });

        h.Load(target);
        h.Start();
        Assert.True(h.WaitFor(p => played.Count == 1, 2000));
        var (position, voice) = h.Get(_ => played[0]);
        // A target position of 0.5 s must fire between 0.45 and 0.75 s, leaving room for timing.
        Assert.InRange(position, 0.45, 0.75);
        Assert.Equal(jingle, ((AudioFileTrack)voice.VoiceOverAudio.Track).Filename);
        Assert.True(voice.VoiceOverAudio.EnableTalkOver && voice.VoiceOverAudio.UseTalkOverEndPos);
        Assert.True(h.Get(_ => voice.TrackPlayer.IsPlaying));
        Assert.True(h.WaitFor(p => !p.IsPlaying, 3000));

        // With sweepers disabled, playing the target again must not add a second entry.
        sweepers.EnableSweepers = false;
        h.Start();
        Assert.True(h.WaitFor(p => !p.IsPlaying, 3000));
        Assert.Single(h.Get(_ => played.ToArray()));
    }
}
