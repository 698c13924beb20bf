namespace Salamandra.Audio.Models.Enums
{
    public enum PlaybackStopType
    {
        /// <summary>The stream reached its end (or its overlap point).</summary>
        ReachedEnd,
        StoppedByRequest
    }
}
