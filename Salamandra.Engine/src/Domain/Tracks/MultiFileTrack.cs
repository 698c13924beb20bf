/*
 * Base for tracks that hold a list of playlist entries, with choosing one through GetFile left to
 * subclasses. The list starts empty. Assigning a different list instance raises a notification,
 * while adding or removing items does not.
 */
using Salamandra.Common.Services;
using System.Collections.Generic;

namespace Salamandra.Engine.Domain.Tracks
{
    public abstract class MultiFileTrack : SingleFileTrack
    {
        private List<PlaylistEntryInfo> _filenames;

        public abstract PlaylistEntryInfo GetFile();

        public List<PlaylistEntryInfo> Filenames
        {
            get { return _filenames; }
            set
            {
                if (Equals(_filenames, value)) return;

                _filenames = value;
                OnPropertyChanged(PropertyChangedArgsCache.Filenames);
            }
        }

        #region Constructor
        
        public MultiFileTrack()
        {
            Filenames = new List<PlaylistEntryInfo>();
        }
        
        #endregion
    }
}
