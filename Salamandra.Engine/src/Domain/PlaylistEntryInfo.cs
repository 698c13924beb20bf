namespace Salamandra.Engine.Domain
{
    /// <summary>
    /// One entry of a playlist file. A null duration means unknown.
    /// </summary>
    public class PlaylistEntryInfo
    {
        public string Filename { get; set; }
        public string FriendlyName { get; set; }
        public TimeSpan? Duration { get; set; }

        public PlaylistEntryInfo()
        {
            Filename = string.Empty;
            FriendlyName = string.Empty;
            Duration = null;
        }
    }
}
