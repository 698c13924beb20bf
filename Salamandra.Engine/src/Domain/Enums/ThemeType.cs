namespace Salamandra.Engine.Domain.Enums;

/// <summary>
/// VisualSettings defaults Theme to Light, which is also 0.
/// </summary>
public enum ThemeType
{
    Light,
    Dark
}
