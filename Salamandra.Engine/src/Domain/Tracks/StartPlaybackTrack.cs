/*
 * A command track identified by the fixed name commandtrack.start, with a localized display name.
 */
using Salamandra.Common.Services;

namespace Salamandra.Engine.Domain.Tracks
{
    public class StartPlaybackTrack : PlayerCommandTrack
    {
        public StartPlaybackTrack()
        {
            FriendlyName = Strings.TracksTexts.Track_StartPlayback;

            Filename = "commandtrack.start";
        }
    }
}
