/*
 * A command track that enables or disables sweepers, with the direction fixed in the constructor
 * through both its file name and its display name. Changing TargetState afterwards notifies but
 * leaves those names unchanged.
 */
using Salamandra.Common.Services;

namespace Salamandra.Engine.Domain.Tracks
{
    public class ToggleSweepersTrack : PlayerCommandTrack
    {
        private bool _targetState;

        public bool TargetState
        {
            get { return _targetState; }
            set
            {
                if (_targetState == value) return;

                _targetState = value;
                OnPropertyChanged(PropertyChangedArgsCache.TargetState);
            }
        }

        public ToggleSweepersTrack(bool targetState)
        {
            // The field starts false, so passing false raises no notification.
            TargetState = targetState;

            if (TargetState)
            {
                FriendlyName = Strings.TracksTexts.Track_ToggleSweepers_Enable;

                Filename = "commandtrack.sweepersenable";
            }
            else
            {
                FriendlyName = Strings.TracksTexts.Track_ToggleSweepers_Disable;

                Filename = "commandtrack.sweepersdisable";
            }
        }
    }
}
