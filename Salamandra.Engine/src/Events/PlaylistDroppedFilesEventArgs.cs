/*
 * Event data for the result of a file drop onto a playlist: an error flag and an optional
 * exception, both fixed at construction and defaulting to no error.
 */
using System;

namespace Salamandra.Engine.Events
{
    public class PlaylistDroppedFilesEventArgs : EventArgs
    {
        public bool Error { get; private set; }

        public Exception? Exception { get; private set; }

        public PlaylistDroppedFilesEventArgs(bool error = false, Exception? exception = null)
        {
            Error = error;
            Exception = exception;
        }
    }
}
