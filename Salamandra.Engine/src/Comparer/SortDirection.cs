namespace Salamandra.Engine.Comparer;

/// <summary>
/// Ascending is 0, so an unset direction reads as Ascending.
/// </summary>
public enum SortDirection
{
    Ascending,
    Descending
}
