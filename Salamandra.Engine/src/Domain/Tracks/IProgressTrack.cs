namespace Salamandra.Engine.Domain.Tracks
{
    /// <summary>
    /// A track that lasts for a time instead of playing a file: the player starts it, then polls
    /// Update until HasReachedEnd.
    /// </summary>
    public interface IProgressTrack
    {
        DateTime? StartDateTime { get; set; }

        bool HasReachedEnd { get; }

        void Update();
    }
}
