namespace Salamandra.Engine.Domain.Enums;

/// <summary>
/// The kind of track a scheduled event plays.
/// </summary>
public enum TrackScheduleType
{
    /// <summary>
    /// File is 0, the value an unset schedule type takes. The Toggle members come in Enable/Disable
    /// pairs, one for each target state.
    /// </summary>
    File,
    AudioWebTrack,
    DateFile,
    Playlist,
    SequentialTrack,
    RotationTrack,
    RandomFileTrack,
    LineInTrack,
    Command,
    AudioDevice,
    AudioFileTrack,
    TimeAnnouncementTrack,
    TemperatureAnnouncementTrack,
    HumidityAnnouncementTrack,
    StartPlaylistTrack,
    StopPlaylistTrack,
    OpenPlaylistTrack,
    SystemProcessTrack,
    OpenScheduleTrack,
    ToggleSweepersTrackEnable,
    ToggleSweepersTrackDisable,
    ToggleSilenceDetectorTrackEnable,
    ToggleSilenceDetectorTrackDisable
}
