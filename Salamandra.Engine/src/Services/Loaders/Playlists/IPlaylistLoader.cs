/*
 * A playlist file format, read into entry lists and written back from them.
 */
using Salamandra.Engine.Domain;

namespace Salamandra.Engine.Services.Loaders.Playlists
{
    public interface IPlaylistLoader
    {
        List<PlaylistEntryInfo> Load(string filename);

        void Save(string filename, List<PlaylistEntryInfo> entries);
    }
}
