namespace Salamandra.Engine.Domain
{
    /// <summary>
    /// One folder of the legacy JSON media library: its path, last scan and audio files.
    /// </summary>
    public class DirectoryAudioInfo
    {
        public string DirectoryPath { get; set; }
        public DateTime LastScanDate { get; set; }
        public IEnumerable<string> Files { get; set; }

        public DirectoryAudioInfo()
        {
            DirectoryPath = string.Empty;
            LastScanDate = DateTime.MinValue;
            Files = new List<string>();
        }
    }
}
