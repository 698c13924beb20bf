using Salamandra.Common.Services;

namespace Salamandra.Engine.Domain.Tracks
{
    /// <summary>
    /// Track to handle player tasks: Stop playback, start playback etc.
    /// </summary>
    public class PlayerCommandTrack : SingleFileTrack
    {
        /// <summary>
        /// A command is a single step, so it always reports finished.
        /// </summary>
        public override bool HasTrackFinished { get { return true; } }

        public PlayerCommandTrack()
        {
        }
    }
}
