namespace Salamandra.Engine.Domain.Enums;

/// <summary>
/// TwentyFourHours is 0, so an unset format reads as 24-hour.
/// </summary>
public enum HourFormatType
{
    TwentyFourHours,
    TwelveHours
}
