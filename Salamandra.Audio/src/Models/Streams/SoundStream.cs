using ManagedBass;

namespace Salamandra.Audio.Models.Streams
{
    /// <summary>
    /// One BASS channel.
    /// </summary>
    public abstract class SoundStream
    {
        /// <summary>
        /// BASS handle of the channel; 0 while the stream is closed.
        /// </summary>
        public int Source { get; protected set; }

        /// <summary>
        /// Peak levels of the channel's latest output, 0..32768.
        /// </summary>
        public int LevelLeft => Bass.ChannelGetLevelLeft(Source);
        public int LevelRight => Bass.ChannelGetLevelRight(Source);

        public abstract void OpenStream();

        public virtual void CloseStream()
        {
            if (Source != 0)
                Bass.StreamFree(Source);
            Source = 0;
        }
    }
}
