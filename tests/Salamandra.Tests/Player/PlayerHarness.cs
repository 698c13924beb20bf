/*
 * Builds a CompletePlayer with its services and runs it on a dedicated UI thread, so tests on the
 * xUnit thread touch the player only through that thread. UiThread is a SynchronizationContext
 * whose single thread drains a queue of posted callbacks in order. Run posts work there and blocks
 * the caller until the result or exception comes back. PlayerHarness creates the player on that
 * thread, records the name of each track that becomes current and writes test WAV files into a
 * temp folder. Dispose terminates the player, stops the queue and deletes the folder.
 */
using System.Collections.Concurrent;
using NAudio.Wave;
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Settings;
using Salamandra.Engine.Services;
using Salamandra.DataAccess.Services;
using Salamandra.Services.Players;

namespace Salamandra.Tests.Player;

/// <summary>
/// The UI thread of the program: one thread that runs what is posted to it, in order.
/// </summary>
internal sealed class UiThread : SynchronizationContext, IDisposable
{
    private readonly BlockingCollection<(SendOrPostCallback, object?)> queue = new();
    private readonly Thread thread;

    public UiThread()
    {
        thread = new Thread(() =>
        {
            // With itself as the thread's context, events and continuations captured on this
            // thread are posted back into the same queue.
            SetSynchronizationContext(this);
            // GetConsumingEnumerable blocks while the queue is empty and ends once CompleteAdding
            // has been called and the queue is drained, letting the thread finish.
            foreach (var (callback, state) in queue.GetConsumingEnumerable()) callback(state);
        }) { IsBackground = true };
        thread.Start();
    }

    public override void Post(SendOrPostCallback d, object? state)
    {
        // Engine callbacks may still arrive after the player is gone.
        try { queue.Add((d, state)); } catch (InvalidOperationException) { }
    }

    public T Run<T>(Func<T> func)
    {
        // Called from the UI thread itself, Run runs inline; posting and waiting would deadlock,
        // since the thread would wait on work queued behind itself.
        if (Thread.CurrentThread == thread) return func();
        // RunContinuationsAsynchronously keeps the waiting caller's continuations from running
        // inline on the UI thread when SetResult is called there.
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Exceptions from func reach the caller through the task instead of ending the UI thread's
        // loop.
        Post(_ => { try { done.SetResult(func()); } catch (Exception ex) { done.SetException(ex); } }, null);
        // GetResult rethrows the original exception rather than an AggregateException.
        return done.Task.GetAwaiter().GetResult();
    }

    public void Run(Action action) => Run(() => { action(); return 0; });

    public void Dispose() => queue.CompleteAdding();
}

/// <summary>
/// The main player built as the program builds it, on the stand-in device, with its files in a temp folder.
/// </summary>
internal sealed class PlayerHarness : IDisposable
{
    public readonly string Dir = Directory.CreateTempSubdirectory("salamandra-player-").FullName;
    public readonly UiThread Ui = new();
    public readonly ApplicationSettings Settings = new();
    public CompletePlayer Player = null!;
    public PlaylistManager Playlist = null!;
    /// <summary>
    /// Played is written on the UI thread by the PropertyChanged handler and read from the test
    /// thread, so both sides lock it.
    /// </summary>
    public readonly List<string> Played = new();

    public PlayerHarness(bool logging = false)
    {
        Settings.LoggingSettings.EnableLogging = logging;
        Settings.LoggingSettings.LoggingOutputPath = Path.Combine(Dir, "logs");
        Ui.Run(() =>
        {
            var log = new LogManager(Path.Combine(Dir, "app"), "app", false);
            var trackBuilder = new TrackBuilder();
            Playlist = new PlaylistManager(trackBuilder);
            // The same TrackBuilder serves both the playlist and the player.
            Player = new CompletePlayer(AudioPlayerType.MainPlayer, Playlist, new FileTypeManager(Settings.FileTypeSettings),
                new MediaLibraryScanner(new ConnectionManager(Dir, "library.db"), log), new MultiTrackManager(log), trackBuilder,
                new SettingsService(log), new DeviceManager(Settings.DeviceSettings), log);
            // Initialize receives the settings prepared above, including the logging switch and
            // path.
            Player.Initialize(Settings);
            Player.PropertyChanged += (s, e) =>
            {
                // Each change to a non-null CurrentPlayingTrack adds one name, so a track started
                // twice appears twice.
                if (e.PropertyName == nameof(CompletePlayer.CurrentPlayingTrack) && Player.CurrentPlayingTrack != null)
                    lock (Played) Played.Add(Player.CurrentPlayingTrack.FriendlyName);
            };
        });
    }

    /// <summary>A mono 16-bit WAV: a tone, or silence.</summary>
    public string Wav(string name, double seconds, bool silent = false)
    {
        var path = Path.Combine(Dir, name + ".wav");
        using var writer = new WaveFileWriter(path, new WaveFormat(8000, 16, 1));
        // At 8000 samples a second, 0.4 s gives 3200 samples; the cast drops any fraction.
        for (int i = 0; i < (int)(8000 * seconds); i++)
            writer.WriteSample(silent ? 0 : 0.5f * (float)Math.Sin(2 * Math.PI * 440 * i / 8000));
        return path;
    }

    public void Load(params string[] paths) => Ui.Run(() => Playlist.AddFiles(paths));

    public void Start() => Ui.Run(() => Player.StartPlaybackCommand.Execute(null));

    public T Get<T>(Func<CompletePlayer, T> read) => Ui.Run(() => read(Player));

    public string[] PlayedNames() { lock (Played) return Played.ToArray(); }

    public bool WaitFor(Func<CompletePlayer, bool> condition, int milliseconds = 5000)
    {
        // The deadline uses UtcNow, so local clock shifts neither shorten nor stretch the wait.
        var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
        while (DateTime.UtcNow < end)
        {
            if (Get(condition)) return true;
            Thread.Sleep(20);
        }
        // One last check after the deadline, so a condition that became true during the final
        // sleep still counts.
        return Get(condition);
    }

    public void Dispose()
    {
        // The player is terminated on its own thread before the queue stops taking work.
        Ui.Run(() => Player.Terminate());
        Ui.Dispose();
        // IO and access errors from deleting the folder are ignored, leaving it in place.
        try { Directory.Delete(Dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }
}
