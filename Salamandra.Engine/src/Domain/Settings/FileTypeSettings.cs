using System.Collections.Generic;

namespace Salamandra.Engine.Domain.Settings
{
    /// <summary>
    /// The file type profiles, tried in this order by FileTypeManager.
    /// </summary>
    public class FileTypeSettings
    {
        public List<AudioFileType> FileTypes { get; set; }

        public FileTypeSettings()
        {
            FileTypes = new List<AudioFileType>();
        }
    }
}
