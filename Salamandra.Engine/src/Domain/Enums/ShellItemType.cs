namespace Salamandra.Engine.Domain.Enums;

/// <summary>
/// Passed beside DriveType or FileType to the ShellExplorer item constructors.
/// </summary>
public enum ShellItemType
{
    Drive,
    Folder,
    File
}
