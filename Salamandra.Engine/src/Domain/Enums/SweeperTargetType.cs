namespace Salamandra.Engine.Domain.Enums;

/// <summary>
/// What a sweeper is played over. AudioFile and InPlaylistPath are one value under the two names
/// the code uses.
/// </summary>
public enum SweeperTargetType
{
    AudioFile,
    InPlaylistPath = AudioFile,
    SubFolder,
    LocalPath
}
