namespace Salamandra.Services.Players
{
    /// <summary>
    /// Default shows the track's name; Extended adds its file or marker.
    /// </summary>
    public enum PlayerLogNameType
    {
        Default,
        Extended
    }
}
