namespace Salamandra.Engine.Domain.Enums;

/// <summary>
/// FileName is 0, so an unset search field searches file names.
/// </summary>
public enum ShellSearchField
{
    FileName,
    Artist,
    Title
}
