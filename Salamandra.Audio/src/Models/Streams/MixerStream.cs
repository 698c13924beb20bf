using ManagedBass;
using ManagedBass.Mix;
using Salamandra.Audio.Exceptions;

namespace Salamandra.Audio.Models.Streams
{
    /// <summary>
    /// The engine's output mixer. Its own volume is the master modifier applied over every stream.
    /// </summary>
    public class MixerStream : SoundStream
    {
        public override void OpenStream()
        {
            Source = BassMix.CreateMixerStream(44100, 2, BassFlags.Float);
            if (Source == 0)
                throw new SoundStreamException($"Unable to create the mixer stream: {Bass.LastError}");
        }

        /// <summary>
        /// Slides the master volume to target (0..1) over seconds. Returns false when no slide started.
        /// </summary>
        public bool SlideVolumeModifier(double target, double seconds)
        {
            return Bass.ChannelSlideAttribute(Source, ChannelAttribute.Volume, (float)target, (int)(seconds * 1000.0));
        }
    }
}
