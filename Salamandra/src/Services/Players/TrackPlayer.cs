#nullable enable

using ManagedBass;
using Salamandra.Audio.Events;
using Salamandra.Audio.Exceptions;
using Salamandra.Audio.Models.Enums;
using Salamandra.Audio.Models.Settings;
using Salamandra.Audio.Services;
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Settings;
using Salamandra.Engine.Domain.Tracks;
using Salamandra.Engine.Domain.Tracks.Announcements;
using Salamandra.Engine.Domain.Tracks.Processes;
using Salamandra.Engine.Events;
using Salamandra.Engine.Services;
using Salamandra.Services.Players.Events;
using Salamandra.Windows.Commands;
using Salamandra.Windows.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows.Input;

namespace Salamandra.Services.Players
{
    /// <summary>
    /// Plays one track at a time on its own SoundEngine: start, stop, pause, loop, talk-over, the
    /// tracks that hold several files, a timer that drives the engine and the visual state, and a
    /// log entry per track. Subclasses hook in through the On* methods.
    /// Events of the engine and of the timer run on the SynchronizationContext found at
    /// construction (the UI thread in the program); without one they run one at a time on the
    /// thread pool.
    /// </summary>
    public abstract class TrackPlayer : INotifyPropertyChanged
    {
        #region Attributes

        private const double VisualTimerMilliseconds = 50;
        private const int MaxConsecutiveFailedTracks = 10;

        private readonly object _lock = new();
        private readonly SynchronizationContext? _syncContext;
        private readonly System.Timers.Timer _visualTimer;

        private ApplicationSettings applicationSettings;
        private TrackPlayerState playbackState;
        private TrackPlayerState stateBeforePause;
        private BaseTrack? currentPlayingTrack;
        private PlayerLogEntry? currentPlayingTrackLog;
        private bool enableLoopMode;
        private bool lockControls;
        private bool isTalkOverEnabled;
        private double position;
        private double length;
        private Action? _talkOverOnAction;
        private int _failedTracks;
        private int _tickQueued;

        /// <summary>
        /// True while PlayTrack starts a track; events that arrive meanwhile are ignored.
        /// </summary>
        protected bool _playTrackRunning;

        #endregion

        #region Properties

        public AudioPlayerType PlayerType { get; }
        public FileTypeManager FileTypeManager { get; }
        public MediaLibraryScanner MediaLibraryScanner { get; }
        public MultiTrackManager MultiTrackManager { get; }
        public TrackBuilder TrackBuilder { get; }
        public SettingsService SettingsService { get; }
        public DeviceManager DeviceManager { get; }
        public SoundEngine SoundEngine { get; }

        /// <summary>
        /// Players that play over another (voice-over) keep no log.
        /// </summary>
        public bool IsOverlay { get; set; }

        /// <summary>
        /// The commands whose availability follows the player's state.
        /// </summary>
        public List<ICommand> MediaControls { get; }

        public ICommand TogglePauseCommand { get; }

        /// <summary>
        /// The tracks played, newest first.
        /// </summary>
        public ObservableCollection<PlayerHistoryEntry> PlayerHistory { get; }

        /// <summary>
        /// The engine's id of the current track's stream; -1 when the track has none.
        /// </summary>
        public int SoundStreamIndex { get; protected set; }

        /// <summary>
        /// The volume (0 to 1) of each file, web stream or line-in the player starts.
        /// </summary>
        public double Volume { get; set; } = 1;

        public ApplicationSettings ApplicationSettings
        {
            get { return applicationSettings; }
            private set { if (Equals(applicationSettings, value)) return; applicationSettings = value; OnPropertyChanged(PlayerProperty.ApplicationSettings); }
        }

        public TrackPlayerState PlaybackState
        {
            get { return playbackState; }
            set
            {
                if (playbackState == value) return;
                playbackState = value;
                OnPropertyChanged(PlayerProperty.PlaybackState);
                OnPropertyChanged(PlayerProperty.IsPlaying);
                OnPropertyChanged(PlayerProperty.IsPaused);
            }
        }

        public bool IsPlaying => PlaybackState != TrackPlayerState.Stopped;

        public bool IsPaused => PlaybackState == TrackPlayerState.Paused;

        public BaseTrack? CurrentPlayingTrack
        {
            get { return currentPlayingTrack; }
            private set { if (Equals(currentPlayingTrack, value)) return; currentPlayingTrack = value; OnPropertyChanged(PlayerProperty.CurrentPlayingTrack); }
        }

        public PlayerLogEntry? CurrentPlayingTrackLog
        {
            get { return currentPlayingTrackLog; }
            private set { if (Equals(currentPlayingTrackLog, value)) return; currentPlayingTrackLog = value; OnPropertyChanged(PlayerProperty.CurrentPlayingTrackLog); }
        }

        /// <summary>
        /// Plays the current track again when it ends.
        /// </summary>
        public bool EnableLoopMode
        {
            get { return enableLoopMode; }
            set { if (enableLoopMode == value) return; enableLoopMode = value; OnPropertyChanged(PlayerProperty.EnableLoopMode); UpdateIgnoreOverlap(); }
        }

        public bool LockControls
        {
            get { return lockControls; }
            set { if (lockControls == value) return; lockControls = value; OnPropertyChanged(PlayerProperty.LockControls); MediaControls.RaiseCanExecuteChanged(); }
        }

        public bool IsTalkOverEnabled
        {
            get { return isTalkOverEnabled; }
            private set { if (isTalkOverEnabled == value) return; isTalkOverEnabled = value; OnPropertyChanged(PlayerProperty.IsTalkOverEnabled); }
        }

        /// <summary>
        /// Position and length of the current stream, in seconds, as of the last timer tick.
        /// </summary>
        public double Position
        {
            get { return position; }
            private set { if (position == value) return; position = value; OnPropertyChanged(PlayerProperty.Position); }
        }

        public double Length
        {
            get { return length; }
            private set { if (length == value) return; length = value; OnPropertyChanged(PlayerProperty.Length); }
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// The pause, loop or talk-over state changed.
        /// </summary>
        public event Action? SyncToggleButtons;

        /// <summary>
        /// An audio file or stream started (sweepers look at it).
        /// </summary>
        public event EventHandler<PlayingAudioEventArgs>? PlayingAudio;

        #endregion

        #region Constructor

        public TrackPlayer(AudioPlayerType audioPlayerType, FileTypeManager fileTypeManager, MediaLibraryScanner mediaLibraryScanner, MultiTrackManager multiTrackManager, TrackBuilder trackBuilder, SettingsService settingsService, DeviceManager deviceManager)
        {
            PlayerType = audioPlayerType;
            FileTypeManager = fileTypeManager;
            MediaLibraryScanner = mediaLibraryScanner;
            MultiTrackManager = multiTrackManager;
            TrackBuilder = trackBuilder;
            SettingsService = settingsService;
            DeviceManager = deviceManager;

            _syncContext = SynchronizationContext.Current;
            // The engine captures the same context, so its events come on the same thread.
            SoundEngine = new SoundEngine();
            applicationSettings = new ApplicationSettings();
            SoundStreamIndex = -1;
            MediaControls = new List<ICommand>();
            PlayerHistory = new ObservableCollection<PlayerHistoryEntry>();

            TogglePauseCommand = new RelayCommand(p => TogglePause(), p => IsPlaying && !LockControls);
            MediaControls.Add(TogglePauseCommand);

            _visualTimer = new System.Timers.Timer(VisualTimerMilliseconds) { AutoReset = true };
            _visualTimer.Elapsed += (s, e) =>
            {
                // One tick at a time waits for its turn; a busy thread doesn't pile them up.
                if (Interlocked.Exchange(ref _tickQueued, 1) == 0) Dispatch(VisualTimerTick);
            };
        }

        #endregion

        #region Life cycle

        /// <summary>
        /// Takes the settings, makes the log (OnRefreshingSettings), opens the player's device and
        /// starts the timer.
        /// </summary>
        public void Initialize(ApplicationSettings settings)
        {
            ApplicationSettings = settings;

            OnRefreshingSettings();

            try
            {
                SoundEngine.PrepareEngine();
                DeviceManager.ApplyOutputDevice(SoundEngine, PlayerType);
                OnInitializeSoundEngine();
                SoundEngine.Initialize();
            }
            catch (Exception ex)
            {
                OnSoundEngineInitializeError(ex);
            }

            OnInitializing(ApplicationSettings.GetPlayerSettingsForType(PlayerType));

            _visualTimer.Start();
        }

        public void Terminate()
        {
            _visualTimer.Stop();

            StopPlayback(true);

            OnTerminating();

            try
            {
                SoundEngine.Closing();
            }
            catch (Exception ex)
            {
                OnTerminateSoundEngineError(ex);
            }
        }

        public void SaveSettings(ApplicationSettings settings)
        {
            OnSavingSettings(settings, settings.GetPlayerSettingsForType(PlayerType));
        }

        public void RefreshSettings(ApplicationSettings settings)
        {
            ApplicationSettings = settings;

            OnRefreshingSettings();
        }

        #endregion

        #region Playback

        public void StartPlayback(BaseTrack? baseTrack, bool manual)
        {
            if (baseTrack == null || IsPlaying) return;

            _failedTracks = 0;

            OnStartingPlayback(manual);

            PlayTrack(baseTrack, true, true);
        }

        public void StopPlayback(bool manual)
        {
            if (!IsPlaying) return;

            ResumeOutput();

            if (SoundStreamIndex != -1)
            {
                SoundEngine.Stop(SoundStreamIndex, false);
            }

            SoundStreamIndex = -1;
            PlaybackState = TrackPlayerState.Stopped;
            CurrentPlayingTrack = null;
            Position = Length = 0;

            OnStoppedPlayback(manual);

            RaiseStateChanged();
        }

        protected void StopPlaybackWithError(Exception? ex, string filename = "")
        {
            OnStopPlaybackWithError(ex, filename);

            StopPlayback(false);
        }

        /// <summary>
        /// Holds the output where it is, or lets it go on.
        /// </summary>
        public void TogglePause()
        {
            if (!IsPlaying) return;

            if (IsPaused)
            {
                ResumeOutput();
            }
            else
            {
                stateBeforePause = PlaybackState;
                // Stopping the mixer holds every source where it is; playing it again resumes them.
                Bass.ChannelStop(SoundEngine.MixerStream.Source);
                PlaybackState = TrackPlayerState.Paused;
            }

            RaiseStateChanged();
        }

        private void ResumeOutput()
        {
            if (!IsPaused) return;

            Bass.ChannelPlay(SoundEngine.MixerStream.Source, false);
            PlaybackState = stateBeforePause;
        }

        /// <summary>
        /// Plays the next track (OnPlayingNextTrackOrStop) or stops when there is none.
        /// </summary>
        public void PlayNextTrackOrStop()
        {
            if (!OnPlayingNextTrackOrStop())
            {
                StopPlayback(false);
            }
        }

        /// <summary>
        /// Starts a track. resetQueue makes it the new anchor of what follows
        /// (OnResetPlayingTrackQueue); loadTrack (re)loads the files of a track that holds several.
        /// A track that fails is logged and skipped; a track without sound (a command) ends at once.
        /// </summary>
        public void PlayTrack(BaseTrack baseTrack, bool resetQueue, bool loadTrack)
        {
            bool playedSuccessfully = false;
            bool loggableTrack = true;

            _playTrackRunning = true;

            try
            {
                ResumeOutput();

                if (resetQueue)
                {
                    OnResetPlayingTrackQueue(baseTrack);
                }

                if (loadTrack)
                {
                    OnAddedTrackToQueue(baseTrack);
                    LoadTrack(baseTrack);
                }

                CurrentPlayingTrack = baseTrack;
                SoundStreamIndex = -1;
                PlaybackState = TrackPlayerState.Loading;
                var logEntry = new PlayerLogEntry(baseTrack);
                CurrentPlayingTrackLog = logEntry;

                try
                {
                    OnPlayTrack(baseTrack, out playedSuccessfully, out loggableTrack);
                }
                catch (Exception ex)
                {
                    playedSuccessfully = false;
                    loggableTrack = true;
                    logEntry.Error = ex.Message;
                }

                if (logEntry.Status == PlayerLogStatus.Logging)
                {
                    logEntry.Status = playedSuccessfully ? PlayerLogStatus.OK : PlayerLogStatus.Error;
                }

                OnPlayedTrack(new PlayedTrackEventArgs(logEntry, loggableTrack));
            }
            finally
            {
                _playTrackRunning = false;
            }

            UpdateIgnoreOverlap();
            RaiseStateChanged();

            if (!IsPlaying || CurrentPlayingTrack != baseTrack) return;

            if (!playedSuccessfully)
            {
                SoundStreamIndex = -1;

                if (++_failedTracks >= MaxConsecutiveFailedTracks)
                {
                    StopPlaybackWithError(null, (baseTrack as SingleFileTrack)?.Filename ?? string.Empty);
                }
                else
                {
                    PlayNextTrackOrStop();
                }
            }
            else
            {
                _failedTracks = 0;

                // A track without a stream of its own (a command) is over as soon as it ran. A
                // silence pause ends on the timer, and a track left Loading is taken over by
                // whoever handled it (a loaded playlist).
                if (SoundStreamIndex == -1 && PlaybackState == TrackPlayerState.Playing && baseTrack is not IProgressTrack)
                {
                    TrackEnded();
                }
            }
        }

        /// <summary>
        /// The current track is over: its next file, itself again in loop mode, or what follows.
        /// </summary>
        private void TrackEnded()
        {
            var track = CurrentPlayingTrack;

            SoundStreamIndex = -1;

            if (track != null && (EnableLoopMode || !track.HasTrackFinished))
            {
                PlayTrack(track, false, false);
            }
            else
            {
                PlayNextTrackOrStop();
            }
        }

        public void UpdateIgnoreOverlap()
        {
            OnUpdatedIgnoreOverlap();
        }

        /// <summary>
        /// Lowers the program under a voice (talk-over) or brings it back. whenOn runs once the
        /// volume is down.
        /// </summary>
        public void ToggleTalkOver(TalkOverParameter talkOverParameter, Action? whenOn = null)
        {
            if (!IsTalkOverEnabled)
            {
                IsTalkOverEnabled = true;
                _talkOverOnAction = whenOn;
                SoundEngine.SlideMixerVolumeModifier(talkOverParameter.TalkOverModifier, Math.Max(talkOverParameter.TalkOverFadeOutSeconds, 0.001));
            }
            else
            {
                IsTalkOverEnabled = false;
                _talkOverOnAction = null;
                SoundEngine.SlideMixerVolumeModifier(1, Math.Max(talkOverParameter.TalkOverFadeInSeconds, 0.001));
            }

            SyncToggleButtons?.Invoke();
        }

        #endregion

        #region Tracks

        /// <summary>
        /// Fills the files of announcement, rotation and sequential tracks.
        /// </summary>
        private void LoadTrack(BaseTrack baseTrack)
        {
            switch (baseTrack)
            {
                case TimeAnnouncementTrack time:
                    time.AudiosDirectory = FileTypeManager.TimeAnnouncementFolderPath;
                    break;
                case TemperatureAnnouncementTrack temperature:
                    temperature.AudiosDirectory = FileTypeManager.TemperatureAnnouncementFolderPath;
                    temperature.Temperature = ApplicationSettings.WeatherDataSettings.Temperature;
                    break;
                case HumidityAnnouncementTrack humidity:
                    humidity.AudiosDirectory = FileTypeManager.HumidityAnnouncementFolderPath;
                    humidity.Humidity = ApplicationSettings.WeatherDataSettings.Humidity;
                    break;
            }

            if (baseTrack is RotationTrack rotationTrack)
            {
                MultiTrackManager.RefreshTrack(rotationTrack);
            }
        }

        private FileMixingInfo? GetFileMixingInfo(AudioFileType? fileType)
        {
            return fileType != null && fileType.UseMixingInfo ? fileType.FileMixingInfo : null;
        }

        /// <summary>
        /// Plays a file or a web address through the engine; false when nothing could be played.
        /// </summary>
        private bool PlayAudio(AudioFileTrack audioTrack)
        {
            if (audioTrack is AudioWebTrack webTrack)
            {
                var mixing = GetFileMixingInfo(FileTypeManager.DetectFileType(webTrack.Filename, true));
                SoundStreamIndex = SoundEngine.PlayWebStream(webTrack.Filename, webTrack.Duration?.TotalSeconds ?? 0, Volume, mixing!);
            }
            else
            {
                var mixing = GetFileMixingInfo(FileTypeManager.DetectFileType(audioTrack.Filename, false, audioTrack.SongTags));
                SoundStreamIndex = SoundEngine.PlayAudioFile(audioTrack.Filename, Volume, mixing);

                try
                {
                    // A pre-listen is not a play.
                    if (PlayerType != AudioPlayerType.PreListen)
                        MediaLibraryScanner?.RegisterSongPlayed(audioTrack.Filename, DateTime.Now);
                }
                catch (Exception)
                {
                    // The library is optional for playback.
                }
            }

            PlayingAudio?.Invoke(this, new PlayingAudioEventArgs(SoundStreamIndex, audioTrack.Filename, audioTrack is not AudioWebTrack));

            return true;
        }

        /// <summary>
        /// Plays one file of a track that holds several, and names it in the log.
        /// </summary>
        private bool PlayInnerFile(string? filename, TimeSpan? duration = null)
        {
            if (string.IsNullOrWhiteSpace(filename)) return false;

            var innerTrack = TrackBuilder.CreateTrackFromPlaylistEntry(new PlaylistEntryInfo { Filename = filename, FriendlyName = string.Empty, Duration = duration });

            if (innerTrack is not AudioFileTrack audioTrack) return false;

            if (CurrentPlayingTrackLog != null)
            {
                CurrentPlayingTrackLog.DisplayExtraInfo = true;
                CurrentPlayingTrackLog.ExtraInfo = audioTrack.FriendlyName;
            }

            return PlayAudio(audioTrack);
        }

        #endregion

        #region Hooks

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        protected virtual void OnInitializeSoundEngine()
        {
            SoundEngine.SoundStopped += SoundEngine_SoundStopped;
            SoundEngine.SoundError += SoundEngine_SoundError;
            SoundEngine.VolumeSlided += SoundEngine_VolumeSlided;
        }

        protected virtual void OnSoundEngineInitializeError(Exception ex)
        {
        }

        protected virtual void OnInitializing(PlayerSettings playerSettings)
        {
        }

        protected virtual void OnTerminating()
        {
            SoundEngine.SoundStopped -= SoundEngine_SoundStopped;
            SoundEngine.SoundError -= SoundEngine_SoundError;
            SoundEngine.VolumeSlided -= SoundEngine_VolumeSlided;
        }

        protected virtual void OnTerminateSoundEngineError(Exception ex)
        {
        }

        protected virtual void OnSavingSettings(ApplicationSettings applicationSettings, PlayerSettings playerSettings)
        {
        }

        /// <summary>
        /// Hands the mixing settings to the engine.
        /// </summary>
        protected virtual void OnRefreshingSettings()
        {
            SoundEngine.RefreshMixingSettings(ApplicationSettings.MixingSettings);
        }

        protected virtual void OnStartingPlayback(bool manual)
        {
        }

        protected virtual void OnStoppedPlayback(bool manual)
        {
        }

        protected virtual void OnStopPlaybackWithError(Exception? ex, string filename = "")
        {
        }

        /// <summary>
        /// Plays what follows and returns true, or returns false when nothing follows.
        /// </summary>
        protected virtual bool OnPlayingNextTrackOrStop()
        {
            return false;
        }

        protected virtual void OnResetPlayingTrackQueue(BaseTrack baseTrack)
        {
        }

        protected virtual void OnAddedTrackToQueue(BaseTrack track)
        {
        }

        protected virtual void OnUpdatedTrackDuration(BaseTrack track)
        {
        }

        /// <summary>
        /// Plays each kind of track. playedSuccessfully is false when the track could not be
        /// played; loggableTrack is false for tracks the log leaves out.
        /// </summary>
        protected virtual void OnPlayTrack(BaseTrack baseTrack, out bool playedSuccessfully, out bool loggableTrack)
        {
            loggableTrack = true;

            switch (baseTrack)
            {
                case RotationTrack rotationTrack:
                    // Rotation gives one file per play; sequential and announcements go on
                    // through their files (HasTrackFinished).
                    var entry = MultiTrackManager.GetNextTrack(rotationTrack);
                    playedSuccessfully = PlayInnerFile(entry?.Filename, entry?.Duration);
                    MultiTrackManager.SavePlaylistData(rotationTrack);
                    break;

                case AudioFileTrack audioTrack:
                    playedSuccessfully = PlayAudio(audioTrack);

                    if (audioTrack is not AudioWebTrack && SoundEngine.SoundStreams.TryGetValue(SoundStreamIndex, out var stream))
                    {
                        var duration = TimeSpan.FromSeconds(stream.Length);

                        if (audioTrack.Duration == null || Math.Abs((audioTrack.Duration.Value - duration).TotalMilliseconds) >= 1)
                        {
                            audioTrack.Duration = duration;
                            OnUpdatedTrackDuration(audioTrack);
                        }
                    }
                    break;

                case RandomFileTrack randomTrack:
                    // The folder is queued for the library scan, so later picks come from the library.
                    MediaLibraryScanner?.EnqueueFolder(randomTrack.Filename);
                    var randomFile = MediaLibraryScanner?.GetRandomFileFromLibraryFolder(randomTrack.Filename)
                        ?? MediaLibraryScanner?.GetRandomFileFromSystemFolder(randomTrack.Filename);
                    playedSuccessfully = PlayInnerFile(randomFile);
                    break;

                case LineInTrack lineInTrack:
                    var lineInMixing = GetFileMixingInfo(FileTypeManager.GetLineInFileType());
                    SoundStreamIndex = SoundEngine.PlayLineInStream((int)lineInTrack.InputDeviceType, lineInTrack.Duration?.TotalSeconds ?? 0, Volume, lineInMixing!);
                    playedSuccessfully = true;
                    break;

                case IProgressTrack progressTrack:
                    // A silence pause lasts its time; the timer sees it end.
                    progressTrack.StartDateTime = DateTime.Now;
                    progressTrack.Update();
                    playedSuccessfully = true;
                    break;

                case StopPlaybackTrack:
                    loggableTrack = false;
                    StopPlayback(false);
                    playedSuccessfully = true;
                    return;

                case SystemProcessTrack processTrack:
                    // Text files, web pages and programs open with what the system associates.
                    Process.Start(new ProcessStartInfo(processTrack.Filename) { UseShellExecute = true });
                    playedSuccessfully = true;
                    break;

                case PlayerCommandTrack:
                case PlaylistFileTrack:
                case ScheduleFileTrack:
                    // Commands nobody handles have nothing to play.
                    playedSuccessfully = true;
                    break;

                default:
                    playedSuccessfully = false;
                    if (CurrentPlayingTrackLog != null)
                    {
                        CurrentPlayingTrackLog.Error = "Unsupported track.";
                    }
                    break;
            }

            if (playedSuccessfully)
            {
                PlaybackState = TrackPlayerState.Playing;
            }
        }

        /// <summary>
        /// Adds the played track to the history.
        /// </summary>
        protected virtual void OnPlayedTrack(PlayedTrackEventArgs e)
        {
            if (e.PlayerLogEntry != null && e.LoggableTrack == true)
            {
                PlayerHistory.Insert(0, new PlayerHistoryEntry(e.PlayerLogEntry));
            }
        }

        /// <summary>
        /// Overlap into what follows only when the current track goes on (its next file or loop).
        /// </summary>
        protected virtual void OnUpdatedIgnoreOverlap()
        {
            SoundEngine.IgnoreOverlap = !(EnableLoopMode || (CurrentPlayingTrack != null && !CurrentPlayingTrack.HasTrackFinished));
        }

        protected virtual void OnVisualTimerTicking()
        {
        }

        protected virtual void OnVisualTimerTicked()
        {
        }

        protected virtual void OnSoundError(Exception ex, bool webStream)
        {
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Runs an event's work on the player's context, or alone on the thread pool.
        /// </summary>
        private void Dispatch(Action action)
        {
            if (_syncContext != null)
            {
                _syncContext.Post(_ => action(), null);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(_ => { lock (_lock) action(); });
            }
        }

        private void DispatchEngineEvent(Action action)
        {
            // The engine already posts to the context it captured; without one it calls inline
            // from its own threads.
            if (_syncContext != null) action(); else Dispatch(action);
        }

        private void SoundEngine_SoundStopped(object? sender, SoundStoppedEventArgs e)
        {
            DispatchEngineEvent(() =>
            {
                // Stops the player asked for are already handled.
                if (!IsPlaying || _playTrackRunning || e.StreamId != SoundStreamIndex || e.PlaybackStopType == PlaybackStopType.StoppedByRequest) return;

                TrackEnded();
            });
        }

        private void SoundEngine_SoundError(object? sender, SoundErrorEventArgs e)
        {
            DispatchEngineEvent(() =>
            {
                OnSoundError(e.SoundErrorException, CurrentPlayingTrack is AudioWebTrack);

                if (!IsPlaying) return;

                if (e.SoundErrorException is SoundDeviceException)
                {
                    StopPlaybackWithError(e.SoundErrorException);
                }
                else if (SoundStreamIndex != -1 && !SoundEngine.SoundStreams.ContainsKey(SoundStreamIndex))
                {
                    // The current stream is gone: go on with what follows.
                    if (CurrentPlayingTrackLog != null)
                    {
                        CurrentPlayingTrackLog.Status = PlayerLogStatus.Error;
                        CurrentPlayingTrackLog.Error = e.SoundErrorException.Message;
                    }

                    SoundStreamIndex = -1;
                    PlayNextTrackOrStop();
                }
            });
        }

        private void SoundEngine_VolumeSlided(object? sender, EventArgs e)
        {
            DispatchEngineEvent(() =>
            {
                var action = _talkOverOnAction;
                _talkOverOnAction = null;

                if (IsTalkOverEnabled) action?.Invoke();
            });
        }

        private void VisualTimerTick()
        {
            Interlocked.Exchange(ref _tickQueued, 0);

            if (!SoundEngine.IsInitialized) return;

            OnVisualTimerTicking();

            if (!IsPaused)
            {
                SoundEngine.UpdateTick();
            }

            if (PlaybackState == TrackPlayerState.Playing && !_playTrackRunning && CurrentPlayingTrack is IProgressTrack progressTrack)
            {
                progressTrack.Update();

                if (progressTrack.HasReachedEnd)
                {
                    TrackEnded();
                }
            }

            if (SoundEngine.SoundStreams.TryGetValue(SoundStreamIndex, out var stream))
            {
                Position = stream.Position;
                Length = stream.Length;
            }

            OnVisualTimerTicked();
        }

        private void RaiseStateChanged()
        {
            MediaControls.RaiseCanExecuteChanged();
            SyncToggleButtons?.Invoke();
        }

        #endregion
    }
}
