using ManagedBass;
using Salamandra.Audio.Events;
using Salamandra.Audio.Models.Enums;
using Salamandra.Audio.Models.Settings;
using Salamandra.Audio.Models.Streams.Actionables;

namespace Salamandra.Audio.Models.Streams
{
    /// <summary>
    /// An internet stream. It connects in the background and then raises ReadyToPlayback or
    /// StreamCreationError, on the context the stream was created on when there is one.
    /// </summary>
    public class WebSoundStream : ActionableStream
    {
        private readonly string _url;
        /// <summary>
        /// Captured in the constructor, not in OpenStream, so events go back to the creating
        /// thread's context.
        /// </summary>
        private readonly SynchronizationContext? _syncContext = SynchronizationContext.Current;

        public WebSoundStream(string url, double seconds, BaseMixingInfo fileMixingInfo) : base(seconds, fileMixingInfo)
        {
            _url = url;
        }

        public event EventHandler? ReadyToPlayback;
        public event EventHandler<StreamErrorEventArgs>? StreamCreationError;

        public SoundStreamState StreamState { get; set; }

        public override void OpenStream()
        {
            // Creating a URL stream blocks while it connects, so it runs off the calling thread.
            Task.Run(() =>
            {
                var source = Bass.CreateStream(_url, 0, BassFlags.Decode | BassFlags.Float, null);
                // Read at once on the worker: Bass keeps its error per thread, so the posted
                // callback could not read it.
                var error = Bass.LastError;
                void Raise(object? state)
                {
                    if (source == 0)
                    {
                        StreamCreationError?.Invoke(this, new StreamErrorEventArgs(error.ToString()));
                        return;
                    }
                    // Source is set only on success, on the same context that raises the events.
                    Source = source;
                    ReadyToPlayback?.Invoke(this, EventArgs.Empty);
                }
                // With no context, both events fire on the thread-pool thread.
                if (_syncContext is null)
                    Raise(null);
                else
                    _syncContext.Post(Raise, null);
            });
        }
    }
}
