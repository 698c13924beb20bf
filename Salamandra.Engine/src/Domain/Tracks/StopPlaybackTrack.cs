/*
 * A command track identified by the fixed name commandtrack.stop, with a localized display name.
 */
using Salamandra.Common.Services;

namespace Salamandra.Engine.Domain.Tracks
{
    public class StopPlaybackTrack : PlayerCommandTrack
    {
        public StopPlaybackTrack()
        {
            FriendlyName = Strings.TracksTexts.Track_StopPlayback;

            Filename = "commandtrack.stop";
        }
    }
}
