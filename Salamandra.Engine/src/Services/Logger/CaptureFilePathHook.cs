/*
 * A Serilog file lifecycle hook that records the path of each file the sink opens, so Path holds
 * the most recently opened log file.
 */
using System.IO;
using System.Text;
using Serilog.Sinks.File;

namespace Salamandra.Engine.Services.Logger
{
    internal class CaptureFilePathHook : FileLifecycleHooks
    {
        public string Path { get; private set; }

        public override Stream OnFileOpened(string path, Stream underlyingStream, Encoding encoding)
        {
            Path = path;
            return base.OnFileOpened(path, underlyingStream, encoding);
        }
    }
}
