/*
 * Plays short sine-wave WAV files through SoundEngine in real time and checks timing, levels and
 * the events the engine raises. Each test writes its files into its own temp folder and plays
 * them. NextStop arms a one-shot SoundStopped handler and starts the shared stopwatch, so every
 * time a test records counts from its first NextStop call. Tick then calls UpdateTick every 20 ms
 * until that task finishes or times out. Every test is bracketed by PrepareEngine and Initialize
 * in the constructor and Closing in Dispose.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using NAudio.Wave;
using Salamandra.Audio.Events;
using Salamandra.Audio.Models.Enums;
using Salamandra.Audio.Models.Settings;
using Salamandra.Audio.Models.Streams;
using Salamandra.Audio.Services;
using Xunit;

namespace Salamandra.Tests.Audio
{
    /// <summary>
    /// Names the collection that SoundEngineTests joins, with parallelization turned off for it.
    /// </summary>
    [CollectionDefinition("SoundEngine", DisableParallelization = true)]
    public class SoundEngineCollection { }

    /// <summary>
    /// SoundEngine over the ManagedBass stand-in, which plays its mixer in real time without a sound card.
    /// Events arrive on the stand-in's clock thread (no SynchronizationContext in tests).
    /// </summary>
    [Collection("SoundEngine")]
    public class SoundEngineTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder for generated WAV files, and Dispose deletes it
        /// recursively.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("salamandra-audio-").FullName;
        /// <summary>
        /// Every test gets a new engine, with FreeDeviceOnClose set false before the constructor
        /// runs PrepareEngine and Initialize.
        /// </summary>
        private readonly SoundEngine _engine = new() { FreeDeviceOnClose = false };
        /// <summary>
        /// Not running until NextStop starts it and never reset, so all times in a test count from
        /// that test's first NextStop call.
        /// </summary>
        private readonly Stopwatch _clock = new();

        public SoundEngineTests()
        {
            // PrepareEngine comes before Initialize, and the first test asserts IsInitialized
            // after this pair.
            _engine.PrepareEngine();
            _engine.Initialize();
        }

        public void Dispose()
        {
            // Closing comes first so the engine is shut down before the WAV files under _dir are
            // deleted.
            _engine.Closing();
            Directory.Delete(_dir, true);
        }

        /// <summary>A 44.1 kHz stereo 440 Hz sine of the given amplitude (0 = silence).</summary>
        private string Wav(double seconds, double amplitude)
        {
            // A random GUID name lets one test write several files without clashes, as the
            // RefreshMixingSettings test does with two.
            var path = Path.Combine(_dir, $"{Guid.NewGuid():N}.wav");
            using var writer = new WaveFileWriter(path, new WaveFormat(44100, 16, 2));
            // The frame count is seconds times 44100, truncated to int, so 1.0 s gives 44100
            // frames. Each frame is two identical samples, one for left and one for right.
            for (var i = 0; i < (int)(seconds * 44100); i++)
            {
                // WriteSample takes a float in -1..1 and scales it to 16 bits. Amplitude 0.5
                // therefore peaks near 16384 of 32768, which is the level the fade and web-stream
                // tests expect (15500 to 17000).
                var sample = (float)(amplitude * Math.Sin(2 * Math.PI * 440 * i / 44100));
                writer.WriteSample(sample);
                writer.WriteSample(sample);
            }
            return path;
        }

        private Task<(SoundStoppedEventArgs Args, double Seconds)> NextStop()
        {
            var done = new TaskCompletionSource<(SoundStoppedEventArgs, double)>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Declared first and set to null so the lambda can refer to itself when it
            // unsubscribes.
            OnSoundStopped handler = null!;
            // The handler removes itself on its first call, so each NextStop task completes once,
            // with the stop event args and the clock reading at that moment.
            handler = (s, e) => { _engine.SoundStopped -= handler; done.TrySetResult((e, _clock.Elapsed.TotalSeconds)); };
            _engine.SoundStopped += handler;
            // Start does nothing if the clock is already running, so later NextStop calls keep the
            // first start as time zero.
            _clock.Start();
            return done.Task;
        }

        /// <summary>Calls UpdateTick every 20 ms, as the program's timer does, until the task ends.</summary>
        private T Tick<T>(Task<T> task, double timeout = 4, Action? onTick = null)
        {
            // A separate stopwatch for the timeout (4 s by default), independent of _clock.
            var limit = Stopwatch.StartNew();
            while (!task.IsCompleted && limit.Elapsed.TotalSeconds < timeout)
            {
                // The engine's tick is pumped here every 20 ms, and onTick samples state right
                // after each tick.
                _engine.UpdateTick();
                onTick?.Invoke();
                Thread.Sleep(20);
            }
            // A task still pending after the timeout fails the test here instead of blocking on
            // Result.
            Assert.True(task.IsCompleted, "timed out");
            return task.Result;
        }

        [Fact]
        public void PlaysFileToItsEndWithPositionCallback()
        {
            Assert.True(_engine.IsInitialized);
            Assert.Equal("Default", _engine.OutputDevice.Name);
            // Armed before playing so that the stop of a short file cannot be missed.
            var stopped = NextStop();
            double? callbackAt = null;
            var id = _engine.PlayAudioFile(Wav(0.6, 0.5));
            // Length is in seconds and is checked against 0.6 to three decimal places.
            Assert.Equal(0.6, _engine.SoundStreams[id].Length, 3);
            // Sets a sync at 0.3 s into the stream. The callback records the clock so its time can
            // be compared with the stop time.
            Assert.True(_engine.SetupStreamPosSync(id, 0.3, () => callbackAt = _clock.Elapsed.TotalSeconds));

            var (args, seconds) = Tick(stopped);
            Assert.Equal(id, args.StreamId);
            Assert.Equal(PlaybackStopType.ReachedEnd, args.PlaybackStopType);
            // For a 0.6 s file the stop must arrive between 0.55 and 1.2 s after NextStop, which
            // leaves slack for the 20 ms tick.
            Assert.InRange(seconds, 0.55, 1.2);
            // The callback must fire at 0.25 s or later and at least 0.2 s before the stop. A
            // missing callback gives -1, which falls outside the range.
            Assert.InRange(callbackAt ?? -1, 0.25, seconds - 0.2);
            // A stream that reached its end must be gone from SoundStreams by the time Tick
            // returns.
            Assert.False(_engine.SoundStreams.ContainsKey(id));
        }

        [Fact]
        public void OverlapRaisesSoundStoppedBeforeTheEnd()
        {
            // With a 0.5 s overlap on a 1 s file, SoundStopped is expected about 0.5 s in, inside
            // a window of 0.45 to 0.85 s.
            _engine.SoundMixingInfo.EnableOverlap = true;
            _engine.SoundMixingInfo.OverlapSeconds = 0.5;
            var stopped = NextStop();
            var id = _engine.PlayAudioFile(Wav(1.0, 0.5));

            var (args, seconds) = Tick(stopped);
            Assert.InRange(seconds, 0.45, 0.85);
            // At that point the stream is still listed, because it keeps playing its last 0.5 s.
            Assert.True(_engine.SoundStreams.ContainsKey(id), "the stream plays out its overlap");
            // Task.Delay is wrapped as a Task<int> so Tick can pump UpdateTick for 700 ms, past
            // the file's end.
            Tick(Task.Delay(700).ContinueWith(_ => 0));
            Assert.False(_engine.SoundStreams.ContainsKey(id));
        }

        [Fact]
        public void StopOnRequestFadesOutAndSaysSo()
        {
            _engine.SoundMixingInfo.EnableFadeOnStop = true;
            _engine.SoundMixingInfo.FadeOnStopSeconds = 0.4;
            var id = _engine.PlayAudioFile(Wav(1.5, 0.5));
            // Lets playback run for 200 ms before stopping.
            Thread.Sleep(200);
            // Being the test's first NextStop, this starts the clock, so the measured time covers
            // only the stop request.
            var stopped = NextStop();
            _engine.Stop(id, false);

            var (args, seconds) = Tick(stopped);
            Assert.Equal(PlaybackStopType.StoppedByRequest, args.PlaybackStopType);
            // SoundStopped with StoppedByRequest must arrive in under 0.2 s, before the 0.4 s fade
            // has finished.
            Assert.True(seconds < 0.2);
            Assert.True(_engine.SoundStreams.ContainsKey(id), "the stream fades out first");
            // 700 ms covers the 0.4 s fade with slack. The test expects the stream to be removed
            // without any UpdateTick call during this wait.
            Thread.Sleep(700);
            Assert.False(_engine.SoundStreams.ContainsKey(id));
        }

        [Theory]
        [InlineData(0.0, true)]
        [InlineData(0.3, false)]
        public void SilenceDetectorFiresOnlyOnSilence(double amplitude, bool expected)
        {
            // Amplitude 0 gives a silent 1 s file, longer than the 0.3 s threshold, so only that
            // case expects the event. Amplitude 0.3 must not trigger it.
            _engine.SilenceDetectionSeconds = 0.3;
            _engine.EnableSilenceDetector = true;
            var detected = false;
            // The handler only sets a flag, which is read after the stream has stopped.
            _engine.SoundSilenceDetected += (s, e) => detected = true;
            var stopped = NextStop();
            _engine.PlayAudioFile(Wav(1.0, amplitude));

            Tick(stopped);
            Assert.Equal(expected, detected);
        }

        [Fact]
        public void SlidesStreamVolumeWithOneEventPerSlide()
        {
            var slided = 0;
            // Interlocked, because the count is raised on the engine's event thread while the test
            // thread reads it.
            _engine.StreamSlided += (s, e) => Interlocked.Increment(ref slided);
            var id = _engine.PlayAudioFile(Wav(1.5, 0.5));
            // Slides the stream to volume 0.2 over 0.3 s. After a 450 ms wait the slide is over
            // and exactly one event has been raised.
            Assert.True(_engine.SlideStreamVolume(id, 0.2, 0.3));
            Thread.Sleep(450);
            Assert.Equal(1, slided);
            // The expected left level is volume × amplitude × 32768 = 0.2 × 0.5 × 32768 ≈ 3277,
            // accepted between 2949 and 3604.
            Assert.InRange(_engine.MixerStream.LevelLeft, 0.2 * 0.45 * 32768, 0.2 * 0.55 * 32768);
            // A second slide on the same stream is counted separately, bringing the total to 2.
            Assert.True(_engine.SlideStreamVolume(id, 0.4, 0.2));
            Thread.Sleep(400);
            Assert.Equal(2, slided);

            var mixerSlided = 0;
            _engine.VolumeSlided += (s, e) => Interlocked.Increment(ref mixerSlided);
            // The same level range still fits, because stream volume 0.4 times mixer modifier 0.5
            // is again 0.2.
            _engine.SlideMixerVolumeModifier(0.5, 0.2);
            Thread.Sleep(350);
            Assert.Equal(1, mixerSlided);
            Assert.InRange(_engine.MixerStream.LevelLeft, 0.2 * 0.45 * 32768, 0.2 * 0.55 * 32768);
        }

        [Fact]
        public void FadesInAndOut()
        {
            var info = _engine.SoundMixingInfo;
            (info.EnableFadeIn, info.FadeInSeconds, info.EnableFadeOut, info.FadeOutSeconds) = (true, 0.4, true, 0.4);
            // Pairs of clock time and left level, sampled after each tick.
            var levels = new List<(double Time, int Level)>();
            var stopped = NextStop();
            _engine.PlayAudioFile(Wav(1.4, 0.5));

            var (_, end) = Tick(stopped, onTick: () => levels.Add((_clock.Elapsed.TotalSeconds, _engine.MixerStream.LevelLeft)));
            // Shortly after the start the level must be under 11000, well below the peak near
            // 16384 that is reached once the 0.4 s fade-in is over.
            Assert.True(levels.First(x => x.Time > 0.05).Level < 11000, "starts quiet");
            // On a 1.4 s file, 0.5 to 0.9 s lies between the end of the fade-in (0.4 s) and the
            // start of the fade-out (1.0 s), so the full peak is expected there.
            Assert.InRange(levels.Where(x => x.Time > 0.5 && x.Time < 0.9).Max(x => x.Level), 15500, 17000);
            // The last 0.25 s before SoundStopped falls inside the fade-out, so at least one
            // sample there must be under 11000.
            Assert.True(levels.Where(x => x.Time > end - 0.25).Min(x => x.Level) < 11000, "ends quiet");
        }

        [Fact]
        public void RefreshMixingSettingsReplacesOnlySharedSettings()
        {
            // One stream uses the engine's shared mixing settings, and the other gets its own
            // FileMixingInfo.
            var shared = _engine.PlayAudioFile(Wav(0.5, 0.5));
            var own = new FileMixingInfo();
            var typed = _engine.PlayAudioFile(Wav(0.5, 0.5), fileMixingInfo: own);

            // After the refresh, the shared stream holds an object with the new 2 s overlap that
            // is not the engine's SoundMixingInfo instance. The stream with its own settings keeps
            // that exact object.
            _engine.RefreshMixingSettings(new SoundMixingInfo { EnableOverlap = true, OverlapSeconds = 2 });
            var refreshed = _engine.SoundStreams[shared].FileMixingInfo;
            Assert.Equal(2, refreshed.OverlapSeconds);
            Assert.NotSame(_engine.SoundMixingInfo, refreshed);
            Assert.Same(own, _engine.SoundStreams[typed].FileMixingInfo);
        }

        [Fact]
        public void PlaysWebStreamForGivenSeconds()
        {
            var wav = File.ReadAllBytes(Wav(1.5, 0.5));
            // Port 0 lets the OS pick a free port, which is read back from LocalEndpoint to build
            // the URL.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Starts set so the server answers at once. The second half of the test resets it to
            // hold a reply back.
            var answer = new ManualResetEventSlim(true);
            _ = Task.Run(() =>
            {
                // Serves every connection the same response. The loop ends when listener.Stop
                // makes AcceptTcpClient throw.
                while (true)
                {
                    using var client = listener.AcceptTcpClient();
                    using var stream = client.GetStream();
                    using var request = new StreamReader(stream, leaveOpen: true);
                    // Reads request lines up to the blank line that ends the HTTP headers. The
                    // request itself is ignored.
                    while (!string.IsNullOrEmpty(request.ReadLine())) { }
                    answer.Wait();
                    // Headers with Content-Length and Connection: close, followed by the whole WAV
                    // body.
                    stream.Write(Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: audio/wav\r\nContent-Length: {wav.Length}\r\nConnection: close\r\n\r\n"));
                    stream.Write(wav);
                }
            });
            var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/live";
            var stopped = NextStop();
            var peak = 0;
            // Plays the URL for 0.6 s, so the stream must stop even though the WAV is 1.5 s long.
            var id = _engine.PlayWebStream(url, 0.6);

            var stream = (WebSoundStream)_engine.SoundStreams[id];

            var (args, _) = Tick(stopped, onTick: () => peak = Math.Max(peak, _engine.MixerStream.LevelLeft));
            Assert.Equal(id, args.StreamId);
            // StartTime is compared with wall-clock time right after the stop, which puts the
            // playback at 0.55 to 1.0 s.
            Assert.InRange((DateTime.Now - stream.StartTime).TotalSeconds, 0.55, 1.0);
            // A peak between 15000 and 17000 shows the sine reached the mixer at its 0.5
            // amplitude.
            Assert.InRange(peak, 15000, 17000);

            // The engine closed while a stream connects: once connected, the stream is only let go.
            answer.Reset();
            // With the gate reset, this second stream connects but gets no reply yet.
            var connecting = (WebSoundStream)_engine.SoundStreams[_engine.PlayWebStream(url, 0.6)];
            var ready = new TaskCompletionSource();
            connecting.ReadyToPlayback += (s, e) => ready.TrySetResult();
            // Closing happens while the request is pending, and answer.Set then lets the response
            // through.
            _engine.Closing();
            answer.Set();
            // ReadyToPlayback must still be raised within 3 s of closing, and the stream's Source
            // is expected to be 0 afterwards.
            Assert.True(ready.Task.Wait(3000), "the engine's ready handler failed");
            Assert.Equal(0, connecting.Source);
            // Stopping the listener ends the server loop.
            listener.Stop();
        }

        [Fact]
        public void PlaysLineInForGivenSeconds()
        {
            var stopped = NextStop();
            var peak = 0;
            // Line-in device 0 played for 0.5 s. The test expects a stop within 0.45 to 1.0 s and
            // a peak level of zero throughout.
            var id = _engine.PlayLineInStream(0, 0.5);

            var (args, seconds) = Tick(stopped, onTick: () => peak = Math.Max(peak, _engine.MixerStream.LevelLeft));
            Assert.Equal(id, args.StreamId);
            Assert.InRange(seconds, 0.45, 1.0);
            Assert.Equal(0, peak);
        }
    }
}
