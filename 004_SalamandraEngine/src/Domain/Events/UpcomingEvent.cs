namespace Salamandra.Engine.Domain.Events
{
    /// <summary>
    /// An event the schedule will play next.
    /// </summary>
    public class UpcomingEvent
    {
    }
}
