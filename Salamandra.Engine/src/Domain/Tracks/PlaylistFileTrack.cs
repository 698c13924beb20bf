/*
 * A single-file track for a playlist file that always reports itself finished.
 */
namespace Salamandra.Engine.Domain.Tracks
{
    public class PlaylistFileTrack : SingleFileTrack
    {
        public override bool HasTrackFinished { get { return true; } }

        public PlaylistFileTrack()
        {
        }
    }
}
