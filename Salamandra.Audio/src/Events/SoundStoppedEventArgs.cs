using Salamandra.Audio.Models.Enums;

namespace Salamandra.Audio.Events
{
    /// <summary>
    /// PlaybackStopType tells a handler how the StreamId stream stopped.
    /// </summary>
    public class SoundStoppedEventArgs : EventArgs
    {
        public int StreamId { get; set; }
        public PlaybackStopType PlaybackStopType { get; set; }
    }
}
