using ManagedBass;
using ManagedBass.Mix;
using Salamandra.Audio.Models.Enums;
using Salamandra.Audio.Models.Settings;

namespace Salamandra.Audio.Models.Streams
{
    /// <summary>
    /// A stream that plays inside the engine's mixer.
    /// </summary>
    public abstract class PlayableStream : SoundStream
    {
        protected PlayableStream(BaseMixingInfo fileMixingInfo)
        {
            FileMixingInfo = fileMixingInfo;
        }

        public int Id { get; set; }
        public BaseMixingInfo FileMixingInfo { get; set; }
        public bool ApplyOverlapSettings { get; set; }
        /// <summary>
        /// The volume (0..1) the stream plays at once started.
        /// </summary>
        public double Volume { get; set; }
        public bool HasStopped { get; set; }
        public PlaybackStopType PlaybackStopType { get; set; }

        /// <summary>
        /// Length in seconds.
        /// </summary>
        public virtual double Length => Bass.ChannelBytes2Seconds(Source, Bass.ChannelGetLength(Source));

        /// <summary>
        /// Position in seconds, as far as the mixer has played the stream.
        /// </summary>
        public double Position => Bass.ChannelBytes2Seconds(Source, BassMix.ChannelGetPosition(Source));

        /// <summary>
        /// Slides the volume to target over seconds; with 0 seconds it is set at once. Returns false when no
        /// slide was started.
        /// </summary>
        public bool SlideVolume(double target, double seconds)
        {
            if (seconds <= 0)
            {
                Bass.ChannelSetAttribute(Source, ChannelAttribute.Volume, (float)target);
                return false;
            }
            return Bass.ChannelSlideAttribute(Source, ChannelAttribute.Volume, (float)target, (int)(seconds * 1000.0));
        }
    }
}
