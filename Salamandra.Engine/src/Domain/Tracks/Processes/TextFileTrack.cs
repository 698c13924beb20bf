/*
 * Hides the inherited extension list with one that accepts only .txt.
 */
namespace Salamandra.Engine.Domain.Tracks.Processes
{
    public class TextFileTrack : SystemProcessTrack
    {
        public new static string[] SupportedFormats = new[] { ".txt" };

        public TextFileTrack()
        {

        }
    }
}
