/*
 * Now-playing file options default to disabled, with no output path and the system's default text
 * encoding.
 */
using Salamandra.Engine.Domain.Enums;

namespace Salamandra.Engine.Domain.Settings
{
    /// <summary>
    /// The now-playing text file (NowPlayingService.OutputFile and OutputFileEncoding).
    /// </summary>
    public class NowPlayingSettings
    {
        public bool EnableNowPlayingFile { get; set; }
        /// <summary>
        /// Empty until an output file is chosen.
        /// </summary>
        public string OutputFile { get; set; }
        public TextFileEncoding OutputFileEncoding { get; set; }

        public NowPlayingSettings()
        {
            EnableNowPlayingFile = false;
            OutputFile = string.Empty;
            OutputFileEncoding = TextFileEncoding.SystemDefault;
        }
    }
}
