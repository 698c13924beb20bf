namespace Salamandra.Engine.Services
{
    public partial class PlaylistManager
    {
        /// <summary>
        /// Playlist file extensions: plain lists (.lst), rotation (.rot) and sequential (.seq).
        /// </summary>
        public static IEnumerable<string> SupportedPlaylistFormats { get; } = new[] { ".lst", ".rot", ".seq" };
    }
}
