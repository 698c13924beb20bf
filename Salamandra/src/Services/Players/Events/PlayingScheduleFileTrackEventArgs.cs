/*
 * Hands subscribers the ScheduleFileTrack concerned. It is set once in the constructor and cannot
 * be replaced later.
 */
using Salamandra.Engine.Domain.Tracks;
using System;

namespace Salamandra.Services.Players.Events
{
    public class PlayingScheduleFileTrackEventArgs : EventArgs
    {
        public ScheduleFileTrack ScheduleFileTrack { get; }

        public PlayingScheduleFileTrackEventArgs(ScheduleFileTrack scheduleFileTrack)
        {
            ScheduleFileTrack = scheduleFileTrack;
        }
    }
}
