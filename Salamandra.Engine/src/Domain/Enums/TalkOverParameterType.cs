namespace Salamandra.Engine.Domain.Enums;

/// <summary>
/// Only one member, Default, which is also the zero value.
/// </summary>
public enum TalkOverParameterType
{
    Default
}
