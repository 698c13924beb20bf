namespace Salamandra.Engine.Domain.Enums;

/// <summary>
/// SingleFile: one HHmm clip. SplitFile: an HRSHH clip and a MINmm clip.
/// </summary>
public enum TimeAnnouncementFilenameType
{
    SingleFile,
    SplitFile
}
