using ManagedBass;
using Salamandra.Audio.Exceptions;
using Salamandra.Audio.Models.Settings;
using Salamandra.Audio.Models.Streams.Actionables;

namespace Salamandra.Audio.Models.Streams
{
    /// <summary>
    /// A recording input (line-in) played through the mixer.
    /// </summary>
    public class LineInStream : ActionableStream
    {
        private readonly int _device;

        public LineInStream(int device, double seconds, BaseMixingInfo fileMixingInfo) : base(seconds, fileMixingInfo)
        {
            _device = device;
        }

        public override void OpenStream()
        {
            // The input device stays open from an earlier line-in stream.
            if (!Bass.RecordInit(_device) && Bass.LastError != Errors.Already)
                throw new SoundDeviceException($"Input device {_device} initialization error: {Bass.LastError}");

            Source = Bass.RecordStart(44100, 2, BassFlags.Float, null);
            if (Source == 0)
                throw new SoundStreamException($"Unable to record from input device {_device}: {Bass.LastError}");
        }
    }
}
