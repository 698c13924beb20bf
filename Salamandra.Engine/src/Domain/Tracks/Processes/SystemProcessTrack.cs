/*
 * Base for tracks that open a file, with HasTrackFinished always true.
 */
using Salamandra.Common.Services;

namespace Salamandra.Engine.Domain.Tracks.Processes
{
    public class SystemProcessTrack : SingleFileTrack
    {
        /// <summary>
        /// Subclasses hide this list with narrower ones declared with new.
        /// </summary>
        public static string[] SupportedFormats = new[] { ".exe", ".bat", ".cmd", ".txt", ".htm", ".html" };

        public override bool HasTrackFinished { get { return true; } }

        public SystemProcessTrack()
        {
        }
    }
}
