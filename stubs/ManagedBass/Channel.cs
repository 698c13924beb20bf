// Stand-in for BASS's channel engine: a decoded source, a mixer or a recording, with its volume, slide and
// syncs, and the clock thread that "plays" every started mixer in real time (there is no sound card): it pulls
// the due frames from the mixer's sources, advances their positions, fires their syncs and keeps peak levels.
using System.Diagnostics;

namespace ManagedBass
{
    internal sealed record Sync(int Id, SyncFlags Type, long Param, SyncProcedure Procedure, IntPtr User);

    internal sealed class Channel
    {
        public int Handle, Rate, Channels, BytesPerSample = 4;
        public long Frames = -1, Consumed, StartTicks, Rendered;
        public double Due;
        public Func<float[], int, int, int>? Read; // null: silence without end (recording)
        public IDisposable? Decoder, Input;
        public bool IsMixer, Playing, Paused, AutoFree, Ended;
        public Channel? Mixer;
        public readonly List<Channel> Sources = new();
        public float Volume = 1;
        public (float From, float To, double Ms, long Start)? Slide;
        public readonly List<Sync> Syncs = new();
        public int PeakLeft, PeakRight;

        public long Bytes(long frames) => frames * Channels * BytesPerSample;

        private static Thread? clock;

        public static void StartClock()
        {
            if (clock != null) return;
            clock = new Thread(Run) { IsBackground = true, Name = "BASS stand-in clock" };
            clock.Start();
        }

        private static void Run()
        {
            var fired = new List<(Sync Sync, int Channel, int Data)>();
            while (true)
            {
                lock (Bass.Lock)
                {
                    var now = Stopwatch.GetTimestamp();
                    foreach (var ch in Bass.Channels.Values.ToArray())
                    {
                        if (ch.Slide is not { } s) continue;
                        var ms = (now - s.Start) * 1000.0 / Stopwatch.Frequency;
                        if (ms < s.Ms)
                        {
                            ch.Volume = s.From + (s.To - s.From) * (float)(ms / s.Ms);
                            continue;
                        }
                        ch.Volume = s.To;
                        ch.Slide = null;
                        ch.Fire(SyncFlags.Slided, (int)ChannelAttribute.Volume, _ => true, fired);
                    }
                    foreach (var mixer in Bass.Channels.Values.Where(x => x.IsMixer && x.Playing).ToArray())
                        mixer.Render(now, fired);
                }
                foreach (var (sync, channel, data) in fired)
                {
                    try { sync.Procedure(sync.Id, channel, data, sync.User); }
                    catch (Exception ex) { Trace.WriteLine(ex); } // keeps the clock running, as BASS keeps playing
                }
                fired.Clear();
                // Each pass sleeps a fixed 5 ms on top of its own work, so slides and syncs can
                // land that much late. BASS instead updates at its UpdatePeriod, 10 ms by default.
                Thread.Sleep(5);
            }
        }

        public void Fire(SyncFlags type, int data, Func<Sync, bool> when, List<(Sync, int, int)> fired)
        {
            foreach (var sync in Syncs.Where(x => (x.Type & ~SyncFlags.Onetime) == type && when(x)).ToArray())
            {
                fired.Add((sync, Handle, data));
                if (sync.Type.HasFlag(SyncFlags.Onetime)) Syncs.Remove(sync);
            }
        }

        private void Render(long now, List<(Sync, int, int)> fired)
        {
            var due = (long)((now - StartTicks) * (double)Rate / Stopwatch.Frequency) - Rendered;
            if (due <= 0) return;
            var n = (int)Math.Min(due, Rate); // after a long stall the clock skips instead of catching up
            Rendered += due;
            var mix = new float[n * 2];
            foreach (var src in Sources.ToArray())
            {
                if (src.Paused || src.Ended) continue;
                src.Due += n * (double)src.Rate / Rate;
                var want = (int)src.Due;
                src.Due -= want;
                if (src.Frames >= 0) want = (int)Math.Min(want, src.Frames - src.Consumed);
                var buf = new float[want * src.Channels];
                var got = buf.Length;
                if (src.Read != null)
                {
                    got = 0;
                    try { for (int read; got < buf.Length && (read = src.Read(buf, got, buf.Length - got)) > 0; got += read) { } }
                    catch (Exception ex) { Trace.WriteLine(ex); } // a damaged file ends where it breaks
                }
                var frames = got / src.Channels;
                float left = 0, right = 0;
                for (int j = 0; j < n && want > 0; j++)
                {
                    // BASS interpolates when it resamples, so the sample values here can differ
                    // from what BASS would output.
                    var i = (int)((long)j * want / n); // nearest-neighbour resampling to the mixer rate
                    if (i >= frames) break;
                    var l = buf[i * src.Channels] * src.Volume;
                    var r = (src.Channels > 1 ? buf[i * src.Channels + 1] : buf[i * src.Channels]) * src.Volume;
                    mix[2 * j] += l;
                    mix[2 * j + 1] += r;
                    left = Math.Max(left, Math.Abs(l));
                    right = Math.Max(right, Math.Abs(r));
                }
                (src.PeakLeft, src.PeakRight) = (Level(left), Level(right));
                long p0 = src.Bytes(src.Consumed), p1 = src.Bytes(src.Consumed += frames);
                src.Ended = got < buf.Length || (src.Frames >= 0 && src.Consumed >= src.Frames);
                src.Fire(SyncFlags.Position, 0, x => x.Param >= p0 && (x.Param < p1 || (src.Ended && x.Param == p1)), fired);
                if (!src.Ended) continue;
                src.Fire(SyncFlags.End, 0, _ => true, fired);
                if (src.AutoFree) Bass.Free(src);
            }
            float peakLeft = 0, peakRight = 0;
            for (var j = 0; j < n; j++)
            {
                peakLeft = Math.Max(peakLeft, Math.Abs(mix[2 * j]));
                peakRight = Math.Max(peakRight, Math.Abs(mix[2 * j + 1]));
            }
            (PeakLeft, PeakRight) = (Level(peakLeft * Volume), Level(peakRight * Volume));
        }

        private static int Level(float peak) => (int)Math.Round(Math.Min(peak, 1f) * 32768);
    }
}
