namespace Salamandra.Engine.Domain.Enums;

/// <summary>
/// Day of an event's month: the plain day chosen, or one counted from the end of the month.
/// </summary>
public enum ScheduledEventDayType
{
    Default,
    LastDayOfMonth,
    LastButOneDayOfMonth,
    ThirdFromLastDayOfMonth
}
