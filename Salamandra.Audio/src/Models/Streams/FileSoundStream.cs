using ManagedBass;
using Salamandra.Audio.Exceptions;
using Salamandra.Audio.Models.Settings;

namespace Salamandra.Audio.Models.Streams
{
    /// <summary>
    /// A local audio file, decoded for the mixer.
    /// </summary>
    public class FileSoundStream : PlayableStream
    {
        private readonly string _filename;

        public FileSoundStream(string filename, BaseMixingInfo fileMixingInfo) : base(fileMixingInfo)
        {
            _filename = filename;
        }

        public override void OpenStream()
        {
            // Decode gives a channel the mixer pulls from instead of playing by itself, and Float
            // gives float samples.
            Source = Bass.CreateStream(_filename, 0, 0, BassFlags.Decode | BassFlags.Float);
            // Zero means failure; LastError must be read before any other Bass call.
            if (Source == 0)
                throw new SoundStreamException($"Unable to open {_filename}: {Bass.LastError}");
        }
    }
}
