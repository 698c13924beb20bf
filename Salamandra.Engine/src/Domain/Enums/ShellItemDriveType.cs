namespace Salamandra.Engine.Domain.Enums;

/// <summary>
/// Unknown is 0, so an unset drive type reads as Unknown.
/// </summary>
public enum ShellItemDriveType
{
    Unknown,
    Removable,
    HardDisk,
    Network,
    CDRom
}
