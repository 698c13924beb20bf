namespace Salamandra.Audio.Events
{
    /// <summary>
    /// Carries only the id of the stream that slid.
    /// </summary>
    public class StreamSlidedEventArgs : EventArgs
    {
        public int StreamId { get; set; }
    }
}
