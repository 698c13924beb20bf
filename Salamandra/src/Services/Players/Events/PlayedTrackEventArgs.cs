/*
 * Passes a played track's log entry and a loggable flag to subscribers. Either may be null, and
 * neither changes after construction.
 */
using System;

namespace Salamandra.Services.Players.Events
{
    public class PlayedTrackEventArgs : EventArgs
    {
        public PlayerLogEntry? PlayerLogEntry { get; }

        public bool? LoggableTrack { get; }

        public PlayedTrackEventArgs(PlayerLogEntry? playerLogEntry, bool? loggableTrack)
        {
            PlayerLogEntry = playerLogEntry;
            LoggableTrack = loggableTrack;
        }
    }
}
