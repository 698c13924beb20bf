namespace Salamandra.Engine.Domain.Enums;

/// <summary>
/// The numeric value is the N of an "N.linein" entry.
/// </summary>
public enum InputDeviceType
{
    LineInOne = 0,
    LineInTwo = 1
}
