namespace Salamandra.Engine.Comparer;

/// <summary>
/// Fields a playlist can be sorted by; Name is 0.
/// </summary>
public enum PlaylistSortCriteria
{
    Name,
    Duration
}
