namespace Salamandra.Audio.Events
{
    public class SoundErrorEventArgs : EventArgs
    {
        public int StreamId { get; set; }
        /// <summary>
        /// Nullable, so a handler must allow an error with no exception.
        /// </summary>
        public Exception? SoundErrorException { get; set; }
    }
}
