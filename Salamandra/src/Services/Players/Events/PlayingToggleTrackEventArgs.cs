/*
 * Carries a single boolean, TargetState, fixed when the arguments are created.
 */
using System;

namespace Salamandra.Services.Players.Events
{
    public class PlayingToggleTrackEventArgs : EventArgs
    {
        public bool TargetState { get; }

        public PlayingToggleTrackEventArgs(bool targetState)
        {
            TargetState = targetState;
        }
    }
}
