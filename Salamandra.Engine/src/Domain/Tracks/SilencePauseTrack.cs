/*
 * Represents a timed pause. The constructor turns seconds into Duration and builds the display
 * name, and HasReachedEnd starts true. Once StartDateTime is set, each Update compares the current
 * time with StartDateTime plus Duration. When the end is reached, Update clears StartDateTime, so
 * later calls report the pause as ended until a new start time is set.
 */
using System;
using Salamandra.Common.Services;

namespace Salamandra.Engine.Domain.Tracks
{
    /// <summary>
    /// Pause playback track.
    /// </summary>
    public class SilencePauseTrack : PlayerCommandTrack, IProgressTrack
    {
        private DateTime? _startedDateTime;
        private bool _isReachedEnd;

        public DateTime? StartDateTime
        {
            get { return _startedDateTime; }
            set
            {
                if (Equals(_startedDateTime, value)) return;

                _startedDateTime = value;
                OnPropertyChanged(PropertyChangedArgsCache.StartDateTime);
            }
        }


        public bool HasReachedEnd
        {
            get { return _isReachedEnd; }
            set
            {
                if (Equals(_isReachedEnd, value)) return;

                _isReachedEnd = value;
                OnPropertyChanged(PropertyChangedArgsCache.HasReachedEnd);
            }
        }


        public override bool HasTrackFinished { get { return true; } }

        public SilencePauseTrack(int seconds = 0)
        {
            Duration = TimeSpan.FromSeconds(seconds);
            FriendlyName = string.Format("{0} - {1} {2}", Strings.TracksTexts.Track_SilencePause, Duration != null ? Duration.Value.TotalSeconds : 0, Strings.TracksTexts.Misc_Seconds);
            HasReachedEnd = true;
        }

        #region Methods

        public void Update()
        {
            HasReachedEnd = false;

            // Without a start time or a duration, the pause counts as over.
            if (StartDateTime == null || Duration == null)
            {
                HasReachedEnd = true;

                return;
            }

            DateTime DateTimeNow = DateTime.Now;

            // With a start of 10:00:00 and 30 seconds, the end is 10:00:30, and any Update at or
            // after that moment ends the pause.
            DateTime? EndDateTime = StartDateTime + Duration;

            if (EndDateTime != null && DateTimeNow >= EndDateTime.Value)
            {
                HasReachedEnd = true;

                // The chained assignment clears both, but only the StartDateTime reset persists
                // because EndDateTime is local.
                StartDateTime =
                EndDateTime = null;
            }
            else
            {
                HasReachedEnd = false;
            }
        }

        #endregion
    }
}
