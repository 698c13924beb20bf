/*
 * Holds one shared PropertyChangedEventArgs per property name, so that setters can raise
 * PropertyChanged without building new arguments each time. TrackPlayer's setters pass these to
 * OnPropertyChanged, and only when the value really changes.
 */
using System.ComponentModel;

namespace Salamandra.Services.Players
{
    /// <summary>
    /// Cached PropertyChanged arguments of the players' properties.
    /// </summary>
    public static class PlayerProperty
    {
        /// <summary>
        /// Each string comes from nameof on the field itself, so renaming a field changes the name
        /// it announces; listeners bound to the old name would then stop updating.
        /// </summary>
        public static readonly PropertyChangedEventArgs PlaylistManager = new(nameof(PlaylistManager));
        public static readonly PropertyChangedEventArgs ScheduleManager = new(nameof(ScheduleManager));
        public static readonly PropertyChangedEventArgs AppLogger = new(nameof(AppLogger));
        public static readonly PropertyChangedEventArgs PlayerLogger = new(nameof(PlayerLogger));
        public static readonly PropertyChangedEventArgs IsPlayingExternalTrack = new(nameof(IsPlayingExternalTrack));
        public static readonly PropertyChangedEventArgs StopAfterCurrentTrack = new(nameof(StopAfterCurrentTrack));
        public static readonly PropertyChangedEventArgs EnableDeleteMode = new(nameof(EnableDeleteMode));
        public static readonly PropertyChangedEventArgs StartPlaybackCommand = new(nameof(StartPlaybackCommand));
        public static readonly PropertyChangedEventArgs StopPlaybackCommand = new(nameof(StopPlaybackCommand));
        public static readonly PropertyChangedEventArgs NextTrackCommand = new(nameof(NextTrackCommand));
        public static readonly PropertyChangedEventArgs ToggleStopAfterCurrentTrackCommand = new(nameof(ToggleStopAfterCurrentTrackCommand));
        public static readonly PropertyChangedEventArgs AudioMeterLevelLeft = new(nameof(AudioMeterLevelLeft));
        public static readonly PropertyChangedEventArgs AudioMeterLevelRight = new(nameof(AudioMeterLevelRight));
        public static readonly PropertyChangedEventArgs StartPlaybackDateTime = new(nameof(StartPlaybackDateTime));
        public static readonly PropertyChangedEventArgs PlaybackUpTime = new(nameof(PlaybackUpTime));

        public static readonly PropertyChangedEventArgs ApplicationSettings = new(nameof(ApplicationSettings));
        /// <summary>
        /// The PlaybackState setter raises this together with IsPlaying and IsPaused, because those
        /// two are computed from PlaybackState and have no setters of their own.
        /// </summary>
        public static readonly PropertyChangedEventArgs PlaybackState = new(nameof(PlaybackState));
        public static readonly PropertyChangedEventArgs IsPlaying = new(nameof(IsPlaying));
        public static readonly PropertyChangedEventArgs IsPaused = new(nameof(IsPaused));
        public static readonly PropertyChangedEventArgs CurrentPlayingTrack = new(nameof(CurrentPlayingTrack));
        public static readonly PropertyChangedEventArgs CurrentPlayingTrackLog = new(nameof(CurrentPlayingTrackLog));
        public static readonly PropertyChangedEventArgs EnableLoopMode = new(nameof(EnableLoopMode));
        /// <summary>
        /// When LockControls changes, the setter also makes MediaControls re-check CanExecute, so
        /// TogglePauseCommand disables while the controls are locked.
        /// </summary>
        public static readonly PropertyChangedEventArgs LockControls = new(nameof(LockControls));
        public static readonly PropertyChangedEventArgs IsTalkOverEnabled = new(nameof(IsTalkOverEnabled));
        /// <summary>
        /// Position and Length are set on the 50 ms timer tick whenever the current stream exists,
        /// so sharing one instance spares an allocation on each change.
        /// </summary>
        public static readonly PropertyChangedEventArgs Position = new(nameof(Position));
        public static readonly PropertyChangedEventArgs Length = new(nameof(Length));
    }
}
