/*
 * Base for tracks named by one file. Filename starts as an empty string, not null, and its setter
 * notifies on any ordinal, case-sensitive difference, so changing only the letter case still
 * raises a notification.
 */
using Salamandra.Common.Services;
using System;

namespace Salamandra.Engine.Domain.Tracks
{
    /// <summary>
    /// A track with a dedicated file name.
    /// </summary>
    public abstract class SingleFileTrack : BaseTrack
    {
        private string _filename;

        #region Properties

        public string Filename
        {
            get { return _filename; }
            set
            {
                if (string.Equals(_filename, value, StringComparison.Ordinal)) return;

                _filename = value;
                OnPropertyChanged(PropertyChangedArgsCache.Filename);
            }
        }

        #endregion

        #region Constructor

        public SingleFileTrack()
        {
            Filename = string.Empty;
        }

        #endregion
    }
}
