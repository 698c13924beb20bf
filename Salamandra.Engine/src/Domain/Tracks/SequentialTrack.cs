/*
 * Plays Filenames in order. It counts as finished when the list is null or empty, the index is -1,
 * or the index sits at the last entry (index 2 of three). RefreshFile calls ResetSequence after
 * the base refresh.
 */
using Salamandra.Common.Services;

namespace Salamandra.Engine.Domain.Tracks
{
    public class SequentialTrack : RotationTrack
    {
        public override bool HasTrackFinished { get { return Filenames == null || Filenames.Count == 0 || CurrentFileIndex == -1 || !(CurrentFileIndex < Filenames.Count-1); } }

        public bool IsLastTrack { get { return CurrentFileIndex == Filenames.Count - 1; } }

        public SequentialTrack()
        {
        }

        public override void RefreshFile()
        {
            base.RefreshFile();
            ResetSequence();
        }
    }
}
