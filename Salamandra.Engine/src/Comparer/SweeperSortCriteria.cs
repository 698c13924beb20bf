namespace Salamandra.Engine.Comparer;

/// <summary>
/// TargetFile is 0, so an unset criterion reads as TargetFile.
/// </summary>
public enum SweeperSortCriteria
{
    TargetFile,
    AudioTrack,
    TargetPosition
}
