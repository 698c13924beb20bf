namespace Salamandra.Engine.Domain.Enums;

/// <summary>
/// Default is 0, the value an unset template type takes.
/// </summary>
public enum NowPlayingTemplateType
{
    Default,
    Inline,
    TextFile
}
