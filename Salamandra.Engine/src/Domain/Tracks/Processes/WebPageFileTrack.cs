/*
 * Derives from ExecutableFileTrack and hides its extension list with .htm and .html only.
 */
namespace Salamandra.Engine.Domain.Tracks.Processes
{
    public class WebPageFileTrack : ExecutableFileTrack
    {
        public new static string[] SupportedFormats = new[] { ".htm", ".html" };


        public WebPageFileTrack()
        {

        }
    }
}
