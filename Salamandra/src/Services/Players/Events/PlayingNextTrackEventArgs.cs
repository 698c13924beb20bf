using Salamandra.Engine.Domain;
using System;

namespace Salamandra.Services.Players.Events
{
    /// <summary>
    /// A subscriber that sets ExternalTrack has that track played instead of the playlist's next.
    /// </summary>
    public class PlayingNextTrackEventArgs : EventArgs
    {
        public BaseTrack? ExternalTrack { get; set; }
    }
}
