using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Services;

namespace Salamandra.Engine.Domain.Events
{
    /// <summary>
    /// One scheduled event: the track it plays (by TrackScheduleType and Filename) and its name.
    /// </summary>
    public class ScheduledEvent : BaseRecord
    {
        public string Filename { get; set; }
        public string FriendlyName { get; set; }
        public bool UseCustomFriendlyName { get; set; }
        public TrackScheduleType TrackScheduleType { get; set; }

        /// <summary>
        /// When it plays: this date and time once, or its day and time every month (UseAnyMonth,
        /// the day given by StartingDayType) or its month, day and time every year (UseAnyYear).
        /// </summary>
        public DateTime StartingDateTime { get; set; }
        public ScheduledEventDayType StartingDayType { get; set; }
        public bool UseAnyMonth { get; set; }
        public bool UseAnyYear { get; set; }

        /// <summary>
        /// An occurrence not started by its expiration (same pattern) is dropped.
        /// </summary>
        public bool UseExpirationDateTime { get; set; }
        public DateTime ExpirationDateTime { get; set; }
        public ScheduledEventDayType ExpiringDayType { get; set; }

        public ScheduledEvent()
        {
            Filename = string.Empty;
            FriendlyName = string.Empty;
            UseCustomFriendlyName = false;
            TrackScheduleType = TrackScheduleType.AudioFileTrack;
        }

        /// <summary>
        /// Names the event after the track it plays, in the current language, unless it has a
        /// custom name.
        /// </summary>
        public void UpdateFriendlyName()
        {
            if (UseCustomFriendlyName)
                return;

            var trackBuilder = new TrackBuilder();
            var track = TrackScheduleType == TrackScheduleType.LineInTrack || TrackScheduleType == TrackScheduleType.RandomFileTrack
                ? trackBuilder.CreateTrackFromScheduledEvent(this)
                : trackBuilder.CreateTrackFromPath(Filename);

            FriendlyName = track.FriendlyName;
        }
    }
}
