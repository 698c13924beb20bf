/*
 * Adds nothing to AudioFileTrack; tags, duplicate flag and finished state are all inherited.
 */
using Salamandra.Common.Services;

namespace Salamandra.Engine.Domain.Tracks
{
    public class AudioWebTrack : AudioFileTrack
    {
        #region Constructor
        public AudioWebTrack()
        {

        }
        #endregion
    }
}
