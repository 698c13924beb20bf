/*
 * Extends TrackPlayer with playlist-driven playback. It owns the PlaylistManager passed in and a
 * ScheduleManager it builds itself. After each track it picks a due scheduled or other external
 * track first, then the playlist's next track, and otherwise lets the base class stop. Special
 * track types such as start/stop markers, playlist and schedule files and toggle tracks are caught
 * in OnPlayTrack and turned into events for subscribers. Four commands built in the constructor
 * share MediaControls, and their CanExecute checks read IsPlaying, LockControls and
 * PlaylistManager.NextTrack. A per-player LogManager is created or replaced from the logging
 * settings and records starts, stops, played tracks and silence handling.
 */
#nullable enable

using Newtonsoft.Json;
using Salamandra.Audio.Events;
using Salamandra.Audio.Services;
using Salamandra.Engine;
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Settings;
using Salamandra.Engine.Domain.Tracks;
using Salamandra.Engine.Domain.Tracks.Announcements;
using Salamandra.Engine.Extensions;
using Salamandra.Engine.Services;
using Salamandra.Services.Players.Events;
using Salamandra.Windows.Commands;
using Salamandra.Windows.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Salamandra.Services.Players
{
    public class CompletePlayer : TrackPlayer
    {
        #region Attributes

        private PlaylistManager playlistManager;
        private ScheduleManager scheduleManager;
        private LogManager appLogger;
        private LogManager playerLogger;
        /// <summary>
        /// True while the track comes from outside the playlist, such as a due scheduled track or
        /// one passed to PlayTrackExternal or StartPlaybackExternal. It is cleared on stop and
        /// whenever playback falls back to the playlist.
        /// </summary>
        private bool playingExternalTrack;
        /// <summary>
        /// Read in OnPlayingNextTrackOrStop to stop instead of advancing, and in
        /// OnUpdatedIgnoreOverlap. It is reset to false in OnStoppedPlayback, so each new playback
        /// starts without it.
        /// </summary>
        private bool stopAfterCurrentTrack;
        /// <summary>
        /// When true, CheckDeleteCurrentTrack removes the playlist's current track each time
        /// playback advances. OnSavingSettings writes it back to the player settings, and
        /// OnInitializing restores it only if KeepDeleteModeLastState is set.
        /// </summary>
        private bool enableDeleteMode;
        private ICommand startPlaybackCommand;
        private ICommand stopPlaybackCommand;
        private ICommand nextTrackCommand;
        private ICommand toggleStopAfterCurrentTrackCommand;
        private float audioMeterLevelLeft;
        private float audioMeterLevelRight;
        /// <summary>
        /// Set at playback start and cleared at stop. PlaybackUpTime is derived from it on every
        /// visual timer tick and is null whenever this is null.
        /// </summary>
        private DateTime? startPlaybackDateTime;
        private TimeSpan? playbackUpTime;

        #endregion

        #region Public Properties

        public PlaylistManager PlaylistManager
        {
            get { return playlistManager; }
            private set { if (Equals(playlistManager, value)) return; playlistManager = value; OnPropertyChanged(PlayerProperty.PlaylistManager); }
        }

        public ScheduleManager ScheduleManager
        {
            get { return scheduleManager; }
            private set { if (Equals(scheduleManager, value)) return; scheduleManager = value; OnPropertyChanged(PlayerProperty.ScheduleManager); }
        }

        public LogManager AppLogger
        {
            get { return appLogger; }
            private set { if (Equals(appLogger, value)) return; appLogger = value; OnPropertyChanged(PlayerProperty.AppLogger); }
        }

        public LogManager PlayerLogger
        {
            get { return playerLogger; }
            private set { if (Equals(playerLogger, value)) return; playerLogger = value; OnPropertyChanged(PlayerProperty.PlayerLogger); }
        }

        public bool IsPlayingExternalTrack
        {
            get { return playingExternalTrack; }
            set { if (playingExternalTrack == value) return; playingExternalTrack = value; OnPropertyChanged(PlayerProperty.IsPlayingExternalTrack); }
        }

        public bool StopAfterCurrentTrack
        {
            get { return stopAfterCurrentTrack; }
            set { if (stopAfterCurrentTrack == value) return; stopAfterCurrentTrack = value; OnPropertyChanged(PlayerProperty.StopAfterCurrentTrack); }
        }

        public bool EnableDeleteMode
        {
            get { return enableDeleteMode; }
            set { if (enableDeleteMode == value) return; enableDeleteMode = value; OnPropertyChanged(PlayerProperty.EnableDeleteMode); }
        }

        public ICommand StartPlaybackCommand
        {
            get { return startPlaybackCommand; }
            set { if (Equals(startPlaybackCommand, value)) return; startPlaybackCommand = value; OnPropertyChanged(PlayerProperty.StartPlaybackCommand); }
        }

        public ICommand StopPlaybackCommand
        {
            get { return stopPlaybackCommand; }
            set { if (Equals(stopPlaybackCommand, value)) return; stopPlaybackCommand = value; OnPropertyChanged(PlayerProperty.StopPlaybackCommand); }
        }

        public ICommand NextTrackCommand
        {
            get { return nextTrackCommand; }
            set { if (Equals(nextTrackCommand, value)) return; nextTrackCommand = value; OnPropertyChanged(PlayerProperty.NextTrackCommand); }
        }

        public ICommand ToggleStopAfterCurrentTrackCommand
        {
            get { return toggleStopAfterCurrentTrackCommand; }
            set { if (Equals(toggleStopAfterCurrentTrackCommand, value)) return; toggleStopAfterCurrentTrackCommand = value; OnPropertyChanged(PlayerProperty.ToggleStopAfterCurrentTrackCommand); }
        }

        /// <summary>
        /// Gets the left audio meter level.
        /// </summary>
        public float AudioMeterLevelLeft
        {
            get { return audioMeterLevelLeft; }
            private set { if (audioMeterLevelLeft == value) return; audioMeterLevelLeft = value; OnPropertyChanged(PlayerProperty.AudioMeterLevelLeft); }
        }

        /// <summary>
        /// Gets the right audio meter level.
        /// </summary>
        public float AudioMeterLevelRight
        {
            get { return audioMeterLevelRight; }
            private set { if (audioMeterLevelRight == value) return; audioMeterLevelRight = value; OnPropertyChanged(PlayerProperty.AudioMeterLevelRight); }
        }

        public DateTime? StartPlaybackDateTime
        {
            get { return startPlaybackDateTime; }
            private set { if (startPlaybackDateTime == value) return; startPlaybackDateTime = value; OnPropertyChanged(PlayerProperty.StartPlaybackDateTime); }
        }

        public TimeSpan? PlaybackUpTime
        {
            get { return playbackUpTime; }
            private set { if (playbackUpTime == value) return; playbackUpTime = value; OnPropertyChanged(PlayerProperty.PlaybackUpTime); }
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when a playlist track was selected to play, but before its begin.
        /// </summary>
        public event EventHandler<PlayingPlaylistFileTrackEventArgs>? PlayingPlaylistFileTrack;

        /// <summary>
        /// Occurs when a schedule file track was selected to play, but before its begin.
        /// </summary>
        public event EventHandler<PlayingScheduleFileTrackEventArgs>? PlayingScheduleFileTrack;

        /// <summary>
        /// Occurs when a sweepers toggle track is going to play.
        /// </summary>
        public event EventHandler<PlayingToggleTrackEventArgs>? PlayingToggleSweepersTrack;

        /// <summary>
        /// Occurs when a silence detector toggle track is going to play.
        /// </summary>
        public event EventHandler<PlayingToggleTrackEventArgs>? PlayingToggleSilenceDetectorTrack;

        /// <summary>
        /// Occurs when the player prompts for the next track to be played.
        /// </summary>
        public event EventHandler<PlayingNextTrackEventArgs>? PlayingNextTrack;

        /// <summary>
        /// Occurs when the player is instructed to stop the current track and play the next one.
        /// </summary>
        public event EventHandler<JumpingToNextTrackEventArgs>? JumpingToNextTrack;

        /// <summary>
        /// Occurs when silence detector detects silence and the player takes an action.
        /// </summary>
        public event EventHandler? SilenceDetectorActioned;

        #endregion

        #region Constructors

        public CompletePlayer(AudioPlayerType audioPlayerType, PlaylistManager playlistManager, FileTypeManager fileTypeManager, MediaLibraryScanner mediaLibraryScanner, MultiTrackManager multiTrackManager, TrackBuilder trackBuilder, SettingsService settingsService, DeviceManager deviceManager, LogManager appLogger)
            : base(audioPlayerType, fileTypeManager, mediaLibraryScanner, multiTrackManager, trackBuilder, settingsService, deviceManager)
        {
            PlaylistManager = playlistManager;
            AppLogger = appLogger;
            ScheduleManager = new ScheduleManager(trackBuilder);
            // Because of ??=, this fills ExternalTrack only when it is still null. It is added in
            // the constructor, so it runs before any handler added later, and those handlers see
            // the due track already set and can replace it.
            PlayingNextTrack += (s, e) => e.ExternalTrack ??= ScheduleManager.GetDueTrack(DateTime.Now);

            // The CanExecute predicates mirror the guards inside the actions: start needs a
            // stopped player and a next track, while next needs a playing player and a next track.
            // Locked controls disable all four commands.
            StartPlaybackCommand = new RelayCommand(p => StartPlayback(PlaylistManager.NextTrack, true), p => !IsPlaying && !LockControls && PlaylistManager.NextTrack != null);
            StopPlaybackCommand = new RelayCommand(p => StopPlayback(true), p => IsPlaying && !LockControls);
            NextTrackCommand = new RelayCommand(p => NextTrack(), p => IsPlaying && !LockControls && PlaylistManager.NextTrack != null);
            ToggleStopAfterCurrentTrackCommand = new RelayCommand(p => ToggleStopAfterCurrentTrack(), p => IsPlaying && !LockControls);

            // Grouping the commands in MediaControls lets PlaylistManager_NextTrackChanged refresh
            // all of their CanExecute states with one RaiseCanExecuteChanged call.
            MediaControls.Add(StartPlaybackCommand);
            MediaControls.Add(StopPlaybackCommand);
            MediaControls.Add(NextTrackCommand);
            MediaControls.Add(ToggleStopAfterCurrentTrackCommand);
        }

        #endregion

        #region Overridden Events

        /// <summary>
        /// The silence handler is attached before the base initialization runs, and OnTerminating
        /// detaches it again.
        /// </summary>
        protected override void OnInitializeSoundEngine()
        {
            //Player engine event handlers
            // ---> Hook up
            SoundEngine.SoundSilenceDetected += SoundEngine_SoundSilenceDetected;

            base.OnInitializeSoundEngine();
        }

        protected override void OnSoundEngineInitializeError(Exception ex)
        {
            PlayerLogger?.Fatal("Error when initializing SoundEngine.", "Engine", ex);

            base.OnSoundEngineInitializeError(ex);
        }

        protected override void OnInitializing(PlayerSettings playerSettings)
        {
            base.OnInitializing(playerSettings);

            // Delete mode is restored only when both settings are true; otherwise it keeps its
            // default of false.
            if (ApplicationSettings.PlayerSettings.KeepDeleteModeLastState && ApplicationSettings.PlayerSettings.EnableDeleteMode)
            {
                EnableDeleteMode = true;
            }

            // Subscribed here and unsubscribed in OnTerminating, so next-track changes drive
            // overlap and command updates only while the player is initialized.
            PlaylistManager.NextTrackChanged += PlaylistManager_NextTrackChanged;

            PlayerLogger?.Verbose($"{PlayerType} opened", "Application");
        }

        protected override void OnTerminating()
        {
            //Player engine event handlers
            // ---> Hook off
            PlaylistManager.NextTrackChanged -= PlaylistManager_NextTrackChanged;
            SoundEngine.SoundSilenceDetected -= SoundEngine_SoundSilenceDetected;

            PlayerLogger?.Verbose($"{PlayerType} closed", "Application");

            // The player log is disposed and nulled through the property, so listeners get a
            // change notification and later null-conditional log calls do nothing.
            if (PlayerLogger is not null)
            {
                PlayerLogger.Dispose();
                PlayerLogger = null;
            }

            base.OnTerminating();
        }

        protected override void OnTerminateSoundEngineError(Exception ex)
        {
            PlayerLogger?.Fatal("Error when closing SoundEngine.", "Device", ex);

            base.OnTerminateSoundEngineError(ex);
        }

        protected override void OnSavingSettings(ApplicationSettings applicationSettings, PlayerSettings playerSettings)
        {
            base.OnSavingSettings(applicationSettings, playerSettings);

            // The base settings are saved first, then delete mode is written, so OnInitializing
            // can restore it next time.
            playerSettings.EnableDeleteMode = EnableDeleteMode;
        }

        protected override void OnRefreshingSettings()
        {
            // The logger is reloaded before the base refresh runs. LoadPlayerLogger returns at
            // once unless ShouldReloadPlayerLog reports a change in the logging settings.
            LoadPlayerLogger(ApplicationSettings.LoggingSettings);

            base.OnRefreshingSettings();
        }

        protected override void OnStartingPlayback(bool manual)
        {
            // Uptime starts at zero here and grows in OnVisualTimerTicked.
            StartPlaybackDateTime = DateTime.Now;
            PlaybackUpTime = TimeSpan.Zero;

            if (manual)
            {
                PlayerLogger?.Information("Starting playback - Manual", "Player");
            }
            else
            {
                PlayerLogger?.Information("Starting playback - Automatic", "Player");
            }

            base.OnStartingPlayback(manual);
        }

        protected override void OnStoppedPlayback(bool manual)
        {
            // Playback state tied to this session is cleared. If the playlist has no next track it
            // is asked to recompute one, so StartPlaybackCommand can be enabled again.
            IsPlayingExternalTrack = false;
            StartPlaybackDateTime = null;
            PlaybackUpTime = null;

            if (PlaylistManager.NextTrack == null)
            {
                PlaylistManager.UpdateNextTrack(true);
            }

            PlaylistManager.CurrentTrack = null;
            // Clearing the flag keeps the next start from stopping right after its first track.
            StopAfterCurrentTrack = false;

            if (manual)
            {
                PlayerLogger?.Information("Stopping playback - Manual", "Player");
            }
            else
            {
                PlayerLogger?.Information("Stopping playback - Automatic", "Player");
            }

            base.OnStoppedPlayback(manual);
        }

        protected override void OnStopPlaybackWithError(Exception? ex, string filename = "")
        {
            // The message is built up in parts. An exception message "X" with filename "a.mp3"
            // gives "There was an error that forced playback to stop. X (a.mp3)", and a blank
            // filename adds nothing.
            string message = "There was an error that forced playback to stop.";

            if (ex != null)
            {
                message = $"{message} {ex.Message}";
            }

            if (!string.IsNullOrWhiteSpace(filename))
            {
                message = $"{message} ({filename})";
            }

            PlayerLogger?.Fatal(message, "Device", ex);

            base.OnStopPlaybackWithError(ex, filename);
        }

        /// <summary>
        /// If we still have tracks in the queue, play next track. 
        /// Otherwise stop playback.
        /// </summary>
        protected override bool OnPlayingNextTrackOrStop()
        {
            // The finished track is removed first when delete mode is on, even if playback then
            // stops because StopAfterCurrentTrack is set.
            CheckDeleteCurrentTrack();

            if (StopAfterCurrentTrack)
            {
                StopPlayback(false);
                return true;
            }

            // Choice order: an ExternalTrack set by any PlayingNextTrack handler wins, then the
            // playlist's NextTrack, and otherwise the base method decides. Loop mode is turned off
            // for an external track.
            PlayingNextTrackEventArgs e = OnPlayingNextTrack();

            if (e.ExternalTrack != null)
            {
                IsPlayingExternalTrack = true;
                EnableLoopMode = false;
                PlayTrack(e.ExternalTrack, true, true);
                return true;
            }
            else
            {
                if (PlaylistManager.NextTrack != null)
                {
                    IsPlayingExternalTrack = false;
                    PlayTrack(PlaylistManager.NextTrack, true, true);
                    return true;
                }
                else
                {
                    IsPlayingExternalTrack = false;
                    return base.OnPlayingNextTrackOrStop();
                }
            }
        }

        /// <summary>
        /// Only the playlist's CurrentTrack is removed, and only when delete mode is on and a
        /// current track exists.
        /// </summary>
        private void CheckDeleteCurrentTrack()
        {
            if (EnableDeleteMode == true)
            {
                if (PlaylistManager.CurrentTrack != null)
                {
                    PlaylistManager.RemoveTracks(new List<BaseTrack>() { PlaylistManager.CurrentTrack }, false);
                }
            }
        }

        /// <summary>
        /// The same args object goes to every handler and is then returned, so the caller reads
        /// whatever ExternalTrack the handlers left in it.
        /// </summary>
        private PlayingNextTrackEventArgs OnPlayingNextTrack()
        {
            PlayingNextTrackEventArgs e = new();

            PlayingNextTrack?.Invoke(this, e);

            return e;
        }

        /// <summary>
        /// Manual skip. It does nothing without a next track. Otherwise it stops the current stream
        /// if one exists, raises JumpingToNextTrack, applies delete mode and plays the playlist's
        /// next track. It does not raise PlayingNextTrack, so a due scheduled track is not picked
        /// here.
        /// </summary>
        private void NextTrack()
        {
            if (PlaylistManager.NextTrack == null) return;

            EnableLoopMode = false;

            if (SoundEngine.SoundStreams.ContainsKey(SoundStreamIndex))
            {
                SoundEngine.Stop(SoundStreamIndex, true);
            }

            OnJumpingToNextTrack();

            CheckDeleteCurrentTrack();

            PlayTrack(PlaylistManager.NextTrack, true, true);
        }

        private void OnJumpingToNextTrack()
        {
            JumpingToNextTrack?.Invoke(this, new JumpingToNextTrackEventArgs());
        }

        /// <summary>
        /// After the flag flips, UpdateIgnoreOverlap runs because OnUpdatedIgnoreOverlap depends on
        /// StopAfterCurrentTrack.
        /// </summary>
        private void ToggleStopAfterCurrentTrack()
        {
            if (!IsPlaying) return;

            StopAfterCurrentTrack = !StopAfterCurrentTrack;

            UpdateIgnoreOverlap();
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// The external flag is set before StartPlayback, so it is already true while the base
        /// starts the track.
        /// </summary>
        public void StartPlaybackExternal(BaseTrack baseTrack)
        {
            IsPlayingExternalTrack = true;

            StartPlayback(baseTrack, false);
        }

        protected override void OnResetPlayingTrackQueue(BaseTrack baseTrack)
        {
            // The track becomes the playlist's current one. If it belongs to the playlist, it is
            // marked as last, added to the blacklist and the next track is recomputed, so the
            // choice takes the new state into account.
            PlaylistManager.CurrentTrack = baseTrack;

            if (PlaylistManager.Tracks.Contains(baseTrack))
            {
                PlaylistManager.SetAsLastTrack(baseTrack);
                PlaylistManager.AddToBlacklist(baseTrack);
                PlaylistManager.UpdateNextTrack(false);
            }

            base.OnResetPlayingTrackQueue(baseTrack);
        }

        protected override void OnAddedTrackToQueue(BaseTrack track)
        {
            // Announcement tracks are not logged. Rotation tracks are logged by file name and all
            // other tracks by friendly name.
            if (track is not AnnouncementTrack)
            {
                if (track is RotationTrack rotationTrack)
                {
                    PlayerLogger?.Verbose($"Loading track {rotationTrack.Filename} to queue...", "Player");
                }
                else
                {
                    PlayerLogger?.Verbose($"Adding track {track.FriendlyName} to queue...", "Player");
                }
            }

            base.OnAddedTrackToQueue(track);
        }

        protected override void OnUpdatedTrackDuration(BaseTrack track)
        {
            // Only tracks in the playlist change the playlist's total duration.
            if (PlaylistManager.Tracks.Contains(track))
            {
                PlaylistManager.UpdateDuration();
            }

            base.OnUpdatedTrackDuration(track);
        }

        protected override void OnPlayTrack(BaseTrack baseTrack, out bool playedSuccessfully, out bool loggableTrack)
        {
            // These defaults stand for every branch below that returns early. Any track not
            // handled here falls through to the base, which sets both outputs itself.
            playedSuccessfully = true;
            loggableTrack = true;

            // A start marker plays no audio. It only switches the state to Playing and is not
            // logged.
            if (baseTrack is StartPlaybackTrack)
            {
                loggableTrack = false;
                PlaybackState = TrackPlayerState.Playing;

                return;
            }

            // A stop marker ends playback as an automatic stop and is not logged.
            if (baseTrack is StopPlaybackTrack)
            {
                loggableTrack = false;

                StopPlayback(false);
                return;
            }

            // Playlist and schedule files are handed to subscribers only when there is one;
            // without a subscriber they fall through to the base. The playlist-file branch returns
            // with the state still at Loading.
            if (baseTrack is PlaylistFileTrack playlistFileTrack)
            {
                if (PlayingPlaylistFileTrack != null)
                {
                    PlaybackState = TrackPlayerState.Loading;
                    loggableTrack = false;

                    PlayingPlaylistFileTrack?.Invoke(this, new PlayingPlaylistFileTrackEventArgs(playlistFileTrack));

                    return;
                }
            }

            if (baseTrack is ScheduleFileTrack scheduleFileTrack)
            {
                // Unlike the playlist-file branch, the state is set back to Playing after the
                // handler returns.
                if (PlayingScheduleFileTrack != null)
                {
                    PlaybackState = TrackPlayerState.Loading;
                    loggableTrack = false;

                    PlayingScheduleFileTrack?.Invoke(this, new PlayingScheduleFileTrackEventArgs(scheduleFileTrack));

                    PlaybackState = TrackPlayerState.Playing;

                    return;
                }
            }

            if (baseTrack is ToggleSweepersTrack toggleSweepersTrack)
            {
                // Toggle tracks stay loggable and switch the current log entry to the extended
                // name type before the handler receives the target state.
                if (PlayingToggleSweepersTrack != null)
                {
                    loggableTrack = true;

                    if (CurrentPlayingTrackLog != null)
                    {
                        CurrentPlayingTrackLog.NameType = PlayerLogNameType.Extended;
                    }

                    PlayingToggleSweepersTrack?.Invoke(this, new PlayingToggleTrackEventArgs(toggleSweepersTrack.TargetState));

                    PlaybackState = TrackPlayerState.Playing;

                    return;
                }
            }

            if (baseTrack is ToggleSilenceDetectorTrack toggleSilenceDetectorTrack)
            {
                if (PlayingToggleSilenceDetectorTrack != null)
                {
                    loggableTrack = true;

                    if (CurrentPlayingTrackLog != null)
                    {
                        CurrentPlayingTrackLog.NameType = PlayerLogNameType.Extended;
                    }

                    PlayingToggleSilenceDetectorTrack?.Invoke(this, new PlayingToggleTrackEventArgs(toggleSilenceDetectorTrack.TargetState));

                    PlaybackState = TrackPlayerState.Playing;

                    return;
                }
            }

            base.OnPlayTrack(baseTrack, out playedSuccessfully, out loggableTrack);
        }

        protected override void OnPlayedTrack(PlayedTrackEventArgs e)
        {
            // Only entries that exist and are flagged as loggable go to the player log.
            if (e.PlayerLogEntry != null && e.LoggableTrack == true)
            {
                RegisterLogEntry(e.PlayerLogEntry);
            }

            base.OnPlayedTrack(e);
        }

        private void RegisterLogEntry(PlayerLogEntry logEntry)
        {
            // The display string gets the extra info in parentheses when requested. OK entries log
            // as information, Error entries log the error text before the message, and Logging
            // entries write nothing. Any other status throws NotImplementedException.
            string message = logEntry.GetFullDisplayString(false);

            if (logEntry.DisplayExtraInfo == true)
            {
                message = $"{message} ({logEntry.ExtraInfo})";
            }

            switch (logEntry.Status)
            {
                case PlayerLogStatus.OK:
                    PlayerLogger?.Information(message, "Player");
                    break;

                case PlayerLogStatus.Error:
                    PlayerLogger?.Error($"{logEntry.Error} ({message})", "Player");
                    break;

                case PlayerLogStatus.Logging:
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        protected override void OnUpdatedIgnoreOverlap()
        {
            // When a next track is waiting and no stop is pending, overlap is never ignored.
            // Otherwise the base decides.
            if (PlaylistManager.NextTrack != null && !StopAfterCurrentTrack)
            {
                SoundEngine.IgnoreOverlap = false;
            }
            else
            {
                base.OnUpdatedIgnoreOverlap();
            }
        }

        /// <summary>
        /// Plays track now, ignoring what track is playing right now.
        /// No crossfade applied.
        /// </summary>
        public void PlayTrackExternal(BaseTrack baseTrack)
        {
            // Unlike NextTrack, this skips the next-track check and delete mode. It stops the
            // current stream if present, raises JumpingToNextTrack and plays the given track as
            // external.
            if (SoundEngine.SoundStreams.ContainsKey(SoundStreamIndex))
            {
                SoundEngine.Stop(SoundStreamIndex, true);
            }

            OnJumpingToNextTrack();

            IsPlayingExternalTrack = true;

            PlayTrack(baseTrack, true, true);
        }

        protected override void OnVisualTimerTicking()
        {
            // Meter levels are scaled from the mixer's 16-bit range to a percentage: a level of
            // 16384 gives 16384 / 32768 * 100 = 50. The mixer stream is assumed non-null once
            // the visual timer runs.
            AudioMeterLevelLeft = (float)SoundEngine.MixerStream!.LevelLeft / 32768 * 100;
            AudioMeterLevelRight = (float)SoundEngine.MixerStream.LevelRight / 32768 * 100;
        }

        protected override void OnVisualTimerTicked()
        {
            // Uptime is the time since start, for example a start 90 seconds ago gives 00:01:30.
            // It is null when no playback has started.
            PlaybackUpTime = StartPlaybackDateTime == null ? null : DateTime.Now - StartPlaybackDateTime;
        }

        private bool ShouldReloadPlayerLog(LoggingSettings loggingSettings)
        {
            // Overlay players and any player type that is not main or auxiliary never get their
            // own log.
            if (IsOverlay || !PlayerType.IsMainOrAuxPlayer())
            {
                return false;
            }

            // A reload is needed when logging was switched on without a logger, or switched off
            // while one exists. Off with no logger needs nothing.
            if ((loggingSettings.EnableLogging && PlayerLogger == null) || (!loggingSettings.EnableLogging && PlayerLogger != null))
            {
                return true;
            }
            else if (!loggingSettings.EnableLogging && PlayerLogger == null)
            {
                return false;
            }
            else if (PlayerLogger == null)
            {
                throw new InvalidOperationException("PlayerLogManager shouldn't be null at this point. Why it happened?");
            }
            else
            {
                // By this point logging is enabled and a logger exists. Both folders pass through
                // EnsureHasDirectorySeparatorChar before the string compare, so they are compared
                // in the same form, and any difference forces a reload.
                string enabledOutputFolder = loggingSettings.LoggingOutputPath.EnsureHasDirectorySeparatorChar();
                string currentOutputFolder = PlayerLogger.OutputFolder.EnsureHasDirectorySeparatorChar();

                if (enabledOutputFolder != currentOutputFolder)
                {
                    return true;
                }
            }

            return false;
        }

        public void LoadPlayerLogger(LoggingSettings loggingSettings)
        {
            if (!ShouldReloadPlayerLog(loggingSettings))
            {
                return;
            }

            // The old logger is always dropped first. A new one is created only if logging is
            // enabled and the path is not blank. With logging enabled but a blank path, no logger
            // is left, so the next refresh sees enabled-without-logger and tries again.
            PlayerLogger?.Dispose();
            PlayerLogger = null;

            if (loggingSettings.EnableLogging && !string.IsNullOrWhiteSpace(loggingSettings.LoggingOutputPath))
            {
                string outputFolder = loggingSettings.LoggingOutputPath.EnsureHasDirectorySeparatorChar();
                // The player type in the prefix keeps each player's log files apart in a shared
                // folder.
                string filePrefix = $"Salamandra {PlayerType} Log - ";

                PlayerLogger = new LogManager(outputFolder, filePrefix, true);

                PlayerLogger.InitializeLog();
            }
        }

        private void SoundEngine_SoundSilenceDetected(object? sender, SoundSilenceDetectedEventArgs e)
        {
            // Silence is ignored while stopped or while PlayTrack is running, since a track switch
            // is already in progress.
            if (!IsPlaying || _playTrackRunning) return;

            if (CurrentPlayingTrack != null)
            {
                // An index of -1 means the current track has no sound stream. The event is
                // ignored, with a warning for any track other than a silence pause or a playlist
                // file.
                if (SoundStreamIndex == -1)
                {
                    if (CurrentPlayingTrack is not SilencePauseTrack && CurrentPlayingTrack is not PlaylistFileTrack)
                    {
                        PlayerLogger?.Warning($"Silence detected on non audio track: {CurrentPlayingTrack.FriendlyName}. Ignoring silence detection.", "SilenceDetector");
                    }
                    return;
                }

                // Streams still connecting are skipped, so a web source that has not delivered
                // audio yet is not treated as silent.
                if (e.ConnectingStreams.Contains(SoundStreamIndex))
                {
                    PlayerLogger?.Warning("Silence detected on connecting AudioWebTrack. Ignoring silence detection.", "SilenceDetector");
                    return;
                }

                PlayerLogger?.Warning($"Silence detected on track {CurrentPlayingTrack.FriendlyName}. Jumping to the next track.", "SilenceDetector");
                PlayerLogger?.Verbose($"Player was on {PlaybackState} state.", "SilenceDetector");
            }
            else
            {
                PlayerLogger?.Warning("Silence detected, but there's no playing track. Jumping to the next track.", "SilenceDetector");
            }

            // Subscribers are told before the player acts. It then stops the silent stream and
            // advances if a next track exists, or otherwise stops playback.
            SilenceDetectorActioned?.Invoke(this, EventArgs.Empty);

            if (PlaylistManager.NextTrack != null)
            {
                SoundEngine.Stop(SoundStreamIndex, true);
                PlaybackState = TrackPlayerState.Loading;
                PlayNextTrackOrStop();
            }
            else
            {
                StopPlayback(false);
            }
        }

        protected override void OnSoundError(Exception ex, bool webStream)
        {
            // The stream error is logged before the base handling runs.
            PlayerLogger?.Error($"Error while playing the stream. {ex.Message}", "Player", ex);

            base.OnSoundError(ex, webStream);
        }

        #endregion

        #region Event Handlers

        private void PlaylistManager_NextTrackChanged(object? sender, EventArgs e)
        {
            // Changes made while PlayTrack runs are ignored. Otherwise the overlap setting is
            // recomputed and the commands whose CanExecute reads NextTrack are refreshed.
            if (_playTrackRunning) return;

            UpdateIgnoreOverlap();

            MediaControls.RaiseCanExecuteChanged();
        }

        #endregion
    }
}
