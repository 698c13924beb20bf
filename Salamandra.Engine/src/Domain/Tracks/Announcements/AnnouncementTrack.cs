using Salamandra.Common.Services;
using System;

namespace Salamandra.Engine.Domain.Tracks.Announcements
{
    /// <summary>
    /// Specialized track to handle morsels of information as a sequence of files, eg time announcement, temperature, humidity etc - a full voice text will be composed of multiple audio files.
    /// </summary>
    public class AnnouncementTrack : SequentialTrack
    {
        private string _audiosDirectory;
        
        /// <summary>
        /// Folder of recorded clips. The comparison is ordinal, so a change in letter case alone
        /// counts as a different folder.
        /// </summary>
        public string AudiosDirectory
        {
            get { return _audiosDirectory; }
            set
            {
                if (string.Equals(_audiosDirectory, value, StringComparison.Ordinal)) return;

                _audiosDirectory = value;
                OnPropertyChanged(PropertyChangedArgsCache.AudiosDirectory);
            }
        }
        
        public AnnouncementTrack() 
        { 
        }

        /// <summary>
        /// Loading and saving do nothing. Subclasses build their entries from AudiosDirectory in
        /// RefreshFile instead.
        /// </summary>
        public override void LoadFromFile()
        {
        }

        public override void SaveToFile()
        {
        }
    }
}
