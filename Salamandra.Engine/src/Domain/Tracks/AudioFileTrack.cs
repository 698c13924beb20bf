/*
 * Describes a song file track carrying its tag data and a duplicate flag. Both setters raise a
 * change notification only when the value differs, with SongTags compared by Equals.
 * HasTrackFinished is always true, so the track counts as finished after its single file.
 */
using Salamandra.Common.Services;

namespace Salamandra.Engine.Domain.Tracks
{
    /// <summary>
    /// Song audio file.
    /// </summary>
    public class AudioFileTrack : SingleFileTrack
    {
        private SongTagsInfo _songTags;
        private bool _isDuplicate;

        public SongTagsInfo SongTags
        {
            get { return _songTags; }
            set
            {
                if (Equals(_songTags, value)) return;

                _songTags = value;
                OnPropertyChanged(PropertyChangedArgsCache.SongTags);
            }
        }


        public override bool HasTrackFinished { get { return true; } }


        public bool IsDuplicate
        {
            get { return _isDuplicate; }
            set
            {
                if (_isDuplicate == value) return;

                _isDuplicate = value;
                OnPropertyChanged(PropertyChangedArgsCache.IsDuplicate);
            }
        }

        public AudioFileTrack()
        {
        }
    }
}
