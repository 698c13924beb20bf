namespace Salamandra.Engine.Domain.Enums;

/// <summary>
/// Type of NowPlayingSettings.OutputFileEncoding, which defaults to SystemDefault.
/// </summary>
public enum TextFileEncoding
{
    SystemDefault,
    Ansi,
    Unicode,
    UnicodeBigEndian,
    Utf8
}
