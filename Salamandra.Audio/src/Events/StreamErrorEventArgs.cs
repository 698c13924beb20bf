namespace Salamandra.Audio.Events
{
    public class StreamErrorEventArgs : EventArgs
    {
        public StreamErrorEventArgs(string message)
        {
            Message = message;
        }

        /// <summary>
        /// Set once by the constructor; WebSoundStream passes the Bass error text here.
        /// </summary>
        public string Message { get; }
    }
}
