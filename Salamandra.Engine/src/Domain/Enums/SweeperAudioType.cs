namespace Salamandra.Engine.Domain.Enums;

/// <summary>
/// What a sweeper plays. AudioFile and LocalFile are one value under the two names the code uses.
/// </summary>
public enum SweeperAudioType
{
    AudioFile,
    LocalFile = AudioFile,
    TimeAnnouncement,
    LocalFileRandom,
    LocalPlaybackArtistHistory,
    LocalPlaybackYearHistory,
    LocalPlaybackStyleHistory
}
