namespace Salamandra.Services.Players
{
    /// <summary>
    /// Logging: the track is still being started; OK: it played; Error: it could not be played.
    /// </summary>
    public enum PlayerLogStatus
    {
        Logging,
        OK,
        Error
    }
}
