namespace Salamandra.Engine.Domain.Events
{
    /// <summary>
    /// An event the schedule will play next: when it starts and until when it may start.
    /// </summary>
    public class UpcomingEvent
    {
        public ScheduledEvent ScheduledEvent { get; }
        public DateTime StartDateTime { get; }
        public DateTime ExpirationDateTime { get; }
        public string FriendlyName => ScheduledEvent.FriendlyName;

        public UpcomingEvent(ScheduledEvent scheduledEvent, DateTime startDateTime, DateTime expirationDateTime)
        {
            ScheduledEvent = scheduledEvent;
            StartDateTime = startDateTime;
            ExpirationDateTime = expirationDateTime;
        }
    }
}
