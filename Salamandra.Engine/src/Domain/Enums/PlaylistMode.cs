namespace Salamandra.Engine.Domain.Enums;

/// <summary>
/// Sequential is 0, so an unset mode reads as Sequential.
/// </summary>
public enum PlaylistMode
{
    Sequential,
    Rotation,
    Loop,
    Manual
}
