/*
 * Decides whether a scheduled event's friendly name is localizable using only its track schedule
 * type: seven types answer true, and every other type, File and Playlist included, answers false.
 */
using Salamandra.Engine.Domain.Events;
using Salamandra.Engine.Domain.Tracks;

namespace Salamandra.Engine.Extensions
{
    public static class ScheduledEventExtensions
    {
        public static bool IsFriendlyNameLocalizable(this ScheduledEvent input)
        {
            var trackType = input.TrackScheduleType;
            return trackType == Domain.Enums.TrackScheduleType.Command || 
                trackType == Domain.Enums.TrackScheduleType.AudioDevice || 
                trackType == Domain.Enums.TrackScheduleType.LineInTrack || 
                trackType == Domain.Enums.TrackScheduleType.DateFile || 
                trackType == Domain.Enums.TrackScheduleType.SequentialTrack || 
                trackType == Domain.Enums.TrackScheduleType.RotationTrack || 
                trackType == Domain.Enums.TrackScheduleType.RandomFileTrack;
        }
    }
}
