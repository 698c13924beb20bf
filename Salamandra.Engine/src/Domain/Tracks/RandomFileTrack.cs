/*
 * A single-file track whose HasTrackFinished always returns true.
 */
using Salamandra.Common.Services;

namespace Salamandra.Engine.Domain.Tracks
{
    public class RandomFileTrack : SingleFileTrack
    {
        public override bool HasTrackFinished { get { return true; } }

        public RandomFileTrack()
        {
        }
    }
}
