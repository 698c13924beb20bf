namespace Salamandra.Services.Players
{
    /// <summary>
    /// Where a player stands: Loading while a track is being started (or a loaded playlist or
    /// schedule takes over), Playing while a track sounds, Paused while the output is held.
    /// </summary>
    public enum TrackPlayerState
    {
        Stopped,
        Loading,
        Playing,
        Paused
    }
}
