namespace Salamandra.Engine.Domain.Enums;

/// <summary>
/// UnknownFile is 0, so an unset file type reads as UnknownFile.
/// </summary>
public enum ShellItemFileType
{
    UnknownFile,
    AudioFile,
    PlaylistFile,
    RotationPlaylistFile,
    SequentialPlaylistFile,
    Playlist_M3U,
    Playlist_M3U8,
    Playlist_PLS
}
