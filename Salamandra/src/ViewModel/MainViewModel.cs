/*
 * Builds and runs the main window's engine. The constructor creates the services, the main player
 * and the commands without starting anything. Loading then starts the library, the tag reader, the
 * player, the schedule, the voice-overs and a one-second timer, and opens a playlist. Terminate
 * stops them after two confirmations. Every player's playlist manager feeds added or loaded tracks
 * to the background tag reader, and the tags it reads come back through TagsReaded to the main
 * player and each auxiliary player. Up to four auxiliary players are created on demand and closed
 * most-recent-first. Hotkeys are collected lazily from this file, MainViewModel.Windows.cs and
 * MainViewModel.PreListen.cs into one dictionary.
 */
using Salamandra.Audio.Services;
using Salamandra.DataAccess.Services;
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Explorer;
using Salamandra.Engine.Domain.Settings;
using Salamandra.Engine.Domain.Tracks;
using Salamandra.Engine.Events;
using Salamandra.Engine.Exceptions;
using Salamandra.Engine.Extensions;
using Salamandra.Engine.Services;
using Salamandra.Engine.Services.Interfaces;
using Salamandra.Engine.Services.Loaders;
using Salamandra.Services;
using Salamandra.Services.Players;
using Salamandra.Strings;
using Salamandra.Windows.Commands;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Salamandra.ViewModel
{
    /// <summary>
    /// The main window's view model: creates the engine's services and players, starts them in
    /// Loading and stops them in Terminate.
    /// </summary>
    public partial class MainViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The library database file, created inside the settings folder by ConnectionManager.
        /// </summary>
        public const string MediaLibraryDatabaseName = "MediaLibrary.db";
        /// <summary>
        /// Joined to the settings folder by EventsFilename.
        /// </summary>
        public const string EventsFileName = "Events.json";

        /// <summary>
        /// Milliseconds between two calls of the services' UpdateTick.
        /// </summary>
        public const int UpdateTickInterval = 1000;

        #region Fields

        private ShellExplorerItem? selectedShellItem;
        private bool enableSweepers;
        private Dictionary<string, KeyBinding>? keyBindings;
        /// <summary>
        /// Also serves as a stop flag: Terminate sets it to null, and UpdateTick returns at once
        /// when it is null.
        /// </summary>
        private Timer? updateTimer;
        /// <summary>
        /// Captured in Loading; when it is null, ticks run on the timer's thread.
        /// </summary>
        private SynchronizationContext? synchronizationContext;

        #endregion

        #region Properties

        public LogManager? ApplicationLogManager { get; }
        public SettingsLoader<ApplicationSettings> SettingsLoader { get; }
        public ApplicationSettings ApplicationSettings { get; }
        public SettingsService SettingsService { get; }
        public string[] Args { get; }
        /// <summary>
        /// Rebuilt on each read from the settings folder, so it follows that folder rather than the
        /// working directory.
        /// </summary>
        public string EventsFilename => Path.Combine(ApplicationManager.Instance.SettingsPath, EventsFileName);

        public DeviceManager DeviceManager { get; }
        public FileTypeManager FileTypeManager { get; }
        public MultiTrackManager MultiTrackManager { get; }
        public TrackBuilder TrackBuilder { get; }
        public ConnectionManager ConnectionManager { get; }
        public MediaLibraryScanner MediaLibraryScanner { get; }
        public TrackTagsReaderService TrackTagsReaderService { get; }
        public NowPlayingService NowPlayingService { get; }
        public WeatherUpdaterService WeatherUpdaterService { get; }
        public ShellExplorerService ShellExplorerService { get; }
        public RecentFilesService RecentFilesService { get; }
        public PlaylistManager PlaylistManager { get; }
        /// <summary>
        /// Belongs to the main player, so it exists only once PlayerViewModel is set in the
        /// constructor.
        /// </summary>
        public ScheduleManager ScheduleManager => PlayerViewModel.CompletePlayer.ScheduleManager;
        public GithubApiService GithubApiService { get; }

        public PlayerViewModel PlayerViewModel { get; }
        public ObservableCollection<PlayerViewModel> AuxPlayers { get; }

        /// <summary>
        /// Derived, so OpenAuxPlayer and CloseAuxPlayer raise its PropertyChanged by hand after
        /// changing the collection.
        /// </summary>
        public bool ShowAuxiliaryPlayers => AuxPlayers.Count > 0;

        public ShellExplorerItem? SelectedShellItem
        {
            get { return selectedShellItem; }
            // Setting the same item again raises no PropertyChanged.
            set { if (Equals(selectedShellItem, value)) return; selectedShellItem = value; OnPropertyChanged(nameof(SelectedShellItem)); }
        }

        /// <summary>
        /// Reads the schedule directly and raises no PropertyChanged of its own.
        /// ToggleEventsCommand invokes SyncToggleButtons instead.
        /// </summary>
        public bool EnableEvents => ScheduleManager.EnableEvents;

        public bool EnableSweepers
        {
            get { return enableSweepers; }
            // The PropertyChanged raised here is what InitializeVoiceOvers listens for to copy the
            // value into SweeperManager.
            set { if (enableSweepers == value) return; enableSweepers = value; OnPropertyChanged(nameof(EnableSweepers)); SyncToggleButtons?.Invoke(); }
        }

        /// <summary>
        /// The file browser's current folder is one of the favourites.
        /// </summary>
        public bool ShellIsFavoritePath => ShellCurrentPath != null && ShellExplorerService.FavoritePaths.Contains(ShellCurrentPath);

        /// <summary>
        /// The file browser's current folder as favourites keep it (no closing separator); null at
        /// the top level.
        /// </summary>
        private string? ShellCurrentPath => ShellExplorerService.CurrentItem == null ? null : Path.TrimEndingDirectorySeparator(ShellExplorerService.CurrentItem.Path);

        /// <summary>
        /// Set only through WindowSizeChanged.
        /// </summary>
        public double WindowWidth { get; private set; }
        public double WindowHeight { get; private set; }

        /// <summary>
        /// The window's hotkeys, made on first use.
        /// </summary>
        public Dictionary<string, KeyBinding> KeyBindings => keyBindings ??= CreateKeyBindings();

        #endregion

        #region Commands

        public ICommand ShellItemDoubleClickCommand { get; }
        public ICommand AddToPlaylistFromShellCommand { get; }
        public ICommand ShellGoBackCommand { get; }
        public ICommand ToggleEventsCommand { get; }
        public ICommand ToggleSweepersCommand { get; }
        public ICommand ToggleShellFavoriteCommand { get; }
        public ICommand OpenAuxPlayerCommand { get; }
        public ICommand CloseAuxPlayerCommand { get; }

        #endregion

        #region Events

        public event PropertyChangedEventHandler? PropertyChanged;

        public event Action? SyncToggleButtons;
        public event Action<ShellExplorerItem>? FocusOnShellItem;
        public event Action? RefreshWindowInputBindings;
        public event Action? OpeningFirstAuxPlayer;
        public event Action? ClosingLastAuxPlayer;
        public event Action? ClosedAuxPlayer;
        public event Action? RefreshingSettings;

        #endregion

        /// <summary>
        /// The order matters. TrackBuilder exists before the playlist manager and the players that
        /// take it, the database connection exists before the scanner, and the scanner exists
        /// before the tag reader.
        /// </summary>
        public MainViewModel(LogManager applicationLogManager, SettingsLoader<ApplicationSettings> settingsLoader, ApplicationSettings applicationSettings, SettingsService settingsService, string[] args)
        {
            ApplicationLogManager = applicationLogManager;
            SettingsLoader = settingsLoader;
            ApplicationSettings = applicationSettings;
            SettingsService = settingsService;
            Args = args;

            DeviceManager = new DeviceManager(ApplicationSettings.DeviceSettings);
            FileTypeManager = new FileTypeManager(ApplicationSettings.FileTypeSettings);
            MultiTrackManager = new MultiTrackManager(applicationLogManager);
            TrackBuilder = new TrackBuilder();

            ConnectionManager = new ConnectionManager(ApplicationManager.Instance.SettingsPath, MediaLibraryDatabaseName);
            MediaLibraryScanner = new MediaLibraryScanner(ConnectionManager, applicationLogManager);
            TrackTagsReaderService = new TrackTagsReaderService(MediaLibraryScanner);
            // Subscribed before any playlist can add tracks, so no tags read are missed.
            TrackTagsReaderService.TagsReaded += TrackTagsReaderService_TagsReaded;

            NowPlayingService = new NowPlayingService(applicationLogManager);
            WeatherUpdaterService = new WeatherUpdaterService(ApplicationSettings.WeatherDataSettings, applicationLogManager);
            GithubApiService = new GithubApiService(ApplicationSettings.UpdateCheckSettings);

            ShellExplorerService = new ShellExplorerService();
            // Lets the file browser list both audio files and playlist files.
            ShellExplorerService.SupportedFiles = SoundEngine.SupportedAudioFormats.Concat(PlaylistManager.SupportedPlaylistFormats).ToList();
            ShellExplorerService.FavoritePaths = ApplicationSettings.ShellExplorerSettings.FavoritePaths;

            RecentFilesService = new RecentFilesService();

            PlaylistManager = new PlaylistManager(TrackBuilder);
            // Every track list that is added or loaded has its audio files queued for tag reading.
            PlaylistManager.PlaylistAddedTracks += (s, e) => ReadTags(e.Tracks);
            PlaylistManager.PlaylistLoaded += (s, e) => ReadTags(PlaylistManager.Tracks);
            // The main player is made and joined here. Only its events open playlists, load
            // schedules and export now-playing data.
            PlayerViewModel = new PlayerViewModel(CreatePlayer(AudioPlayerType.MainPlayer, PlaylistManager));
            JoinMainPlayer(PlayerViewModel.CompletePlayer);
            AuxPlayers = new ObservableCollection<PlayerViewModel>();

            ShellItemDoubleClickCommand = new RelayCommand(async p => await ShellItemDoubleClick());
            // CanExecute accepts only an IList, so the cast in the action cannot fail.
            AddToPlaylistFromShellCommand = new RelayCommand(p => AddToPlaylistFromShell((IList)p!), p => p is IList);
            ShellGoBackCommand = new RelayCommand(async p => await ShellGoBack());
            ToggleEventsCommand = new RelayCommand(p => { ScheduleManager.EnableEvents = !ScheduleManager.EnableEvents; SyncToggleButtons?.Invoke(); });
            ToggleSweepersCommand = new RelayCommand(p => EnableSweepers = !EnableSweepers);
            ToggleShellFavoriteCommand = new RelayCommand(p => ToggleShellFavorite());
            // At most four auxiliary players. OpenAuxPlayer also stops by itself when every
            // auxiliary type is in use.
            OpenAuxPlayerCommand = new RelayCommand(p => OpenAuxPlayer(), p => AuxPlayers.Count < 4);
            CloseAuxPlayerCommand = new RelayCommand(p => CloseAuxPlayer(), p => ShowAuxiliaryPlayers);
        }

        #region Start and quit

        /// <summary>
        /// Starts everything the constructor made, then opens the playlist given in the args.
        /// </summary>
        public async Task Loading()
        {
            // Captured from the caller's thread, the window's thread when the window calls this,
            // so that timer ticks can be posted back to it.
            synchronizationContext = SynchronizationContext.Current;

            PlayerViewModel.PlayerHistoryVisible = ApplicationSettings.VisualSettings.PlayerHistoryVisible;

            // The database is brought up to date before the first scan uses it, and the scan runs
            // before the tag reader starts.
            new MediaLibraryUpdater(ConnectionManager).Initialize();
            MediaLibraryScanner.InitialScan();
            TrackTagsReaderService.StartWorking();

            // The player takes its settings before ApplyServiceSettings sets the folders and name
            // pattern on the shared services.
            PlayerViewModel.CompletePlayer.Initialize(ApplicationSettings);
            ApplyServiceSettings();

            try
            {
                // A missing or broken blacklist is only logged, and start-up goes on.
                PlaylistManager.LoadBlacklist(ApplicationManager.Instance.SettingsPath);
            }
            catch (Exception ex)
            {
                ApplicationLogManager?.Error("Error loading the playlist blacklist.", "Application", ex);
            }

            try
            {
                // No events file simply means no events.
                if (File.Exists(EventsFilename))
                    ScheduleManager.LoadEvents(EventsFilename);
            }
            catch (Exception ex)
            {
                ApplicationLogManager?.Error("Error loading the scheduled events.", "Application", ex);
            }

            // Runs after the main player is initialized, because it subscribes to that player's
            // events and reads its sound engine.
            InitializeVoiceOvers();

            RecentFilesService.Initialize(ApplicationSettings.GeneralSettings.RecentFiles);

            // Awaited, so the playlist below opens only after the drives are listed.
            await ShellExplorerService.LoadLogicalDrives();

            // Takes the first argument whose ending matches a playlist extension, ignoring case,
            // so "SHOW.LST" matches ".lst" when that extension is listed. A playlist given in the
            // arguments wins over the default playlist.
            string? playlistFile = Args.FirstOrDefault(x => PlaylistManager.SupportedPlaylistFormats.Any(f => x.EndsWith(f, StringComparison.OrdinalIgnoreCase)));

            if (playlistFile != null)
                OpenPlaylist(playlistFile);
            else if (ApplicationSettings.GeneralSettings.OpenDefaultPlaylistOnStartup && File.Exists(ApplicationSettings.GeneralSettings.DefaultPlaylist))
                OpenPlaylist(ApplicationSettings.GeneralSettings.DefaultPlaylist);

            if (ApplicationSettings.VisualSettings.PlaylistFont != null)
                PlayerViewModel.SetPlaylistFont(ApplicationSettings.VisualSettings.PlaylistFont);

            // The first tick comes one interval after start-up, and a tick follows each interval
            // after that.
            updateTimer = new Timer(UpdateTimer_Tick, null, UpdateTickInterval, UpdateTickInterval);

            RefreshingSettings?.Invoke();
            SyncToggleButtons?.Invoke();

            // Not awaited, so start-up does not wait on the network. CheckForUpdates catches its
            // own exceptions.
            _ = CheckForUpdates();
        }

        /// <summary>
        /// Asks before quitting while the playlist plays or has unsaved changes; then saves the
        /// settings and stops everything. False keeps the program open.
        /// </summary>
        public bool Terminate()
        {
            // A player still playing in any window asks first. Cancel returns false before
            // anything is stopped or saved.
            if (PlayerViewModel.CompletePlayer.IsPlaying || AuxPlayers.Any(x => x.CompletePlayer.IsPlaying))
            {
                if (MessageBox.Show(ViewsTexts.MainWindow_PlaylistStillPlaying, ViewsTexts.Misc_ApplicationTitle, MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK)
                    return false;
            }

            if (PlaylistManager.HasUnsavedChanges)
            {
                if (MessageBox.Show(ViewsTexts.MainWindow_PlaylistUnsavedChanges, ViewsTexts.Misc_ApplicationTitle, MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK)
                    return false;
            }

            // The timer is stopped first. A tick already posted to the window's thread then finds
            // null and does nothing.
            updateTimer?.Dispose();
            updateTimer = null;

            ClosePreListenPlayers();

            // Saved while the players still exist, since SaveSettings reads each player's state.
            SaveSettings();

            // Auxiliary players stop before the main one. They were opened with FreeDeviceOnClose
            // off, so the device is freed only when the main player terminates.
            foreach (var auxPlayer in AuxPlayers)
                auxPlayer.CompletePlayer.Terminate();

            PlayerViewModel.CompletePlayer.Terminate();
            MediaLibraryScanner.StopScan();
            ShellExplorerService.CancelSearch();
            NowPlayingService.CleanUp();

            return true;
        }

        public void SaveSettings()
        {
            // The live window state is copied into the settings object before it is written.
            ApplicationSettings.VisualSettings.PlayerHistoryVisible = PlayerViewModel.PlayerHistoryVisible;
            ApplicationSettings.GeneralSettings.RecentFiles = RecentFilesService.RecentFileInfos.ToList();

            PlayerViewModel.CompletePlayer.SaveSettings(ApplicationSettings);

            foreach (var auxPlayer in AuxPlayers)
                auxPlayer.CompletePlayer.SaveSettings(ApplicationSettings);

            try
            {
                // The three writes share one try: if the settings file fails, the settings service
                // and the blacklist are not saved either, and the error is only logged.
                SettingsLoader.SaveSettings(ApplicationSettings);
                SettingsService.Save();
                PlaylistManager.SaveBlacklist(ApplicationManager.Instance.SettingsPath);
            }
            catch (Exception ex)
            {
                ApplicationLogManager?.Error(ViewsTexts.MainWindow_Error_SavingSettings, "Application", ex);
            }
        }

        /// <summary>
        /// After the settings dialog: the players and the window (logo) take the new settings.
        /// </summary>
        public void RefreshSettings()
        {
            // The services take the new values before the players refresh, as Loading does.
            ApplyServiceSettings();

            PlayerViewModel.CompletePlayer.RefreshSettings(ApplicationSettings);

            foreach (var auxPlayer in AuxPlayers)
                auxPlayer.CompletePlayer.RefreshSettings(ApplicationSettings);

            RefreshingSettings?.Invoke();
            SyncToggleButtons?.Invoke();
        }

        /// <summary>
        /// The settings window's values that the services hold: announcement folders, the name
        /// pattern and the now-playing file (an empty output file turns the export off).
        /// </summary>
        private void ApplyServiceSettings()
        {
            var general = ApplicationSettings.GeneralSettings;
            FileTypeManager.TimeAnnouncementFolderPath = general.TimeAnnouncementFilesPath;
            FileTypeManager.TemperatureAnnouncementFolderPath = general.TemperatureAnnouncementFilesPath;
            FileTypeManager.HumidityAnnouncementFolderPath = general.HumidityAnnouncementFilesPath;
            TrackBuilder.TagsAsFriendlyName = general.EnableFriendlyNamePattern;
            TrackBuilder.TagsPattern = general.FriendlyNamePattern;

            var nowPlaying = ApplicationSettings.NowPlayingSettings;
            // A disabled export hands the service an empty file name, which turns the export off.
            NowPlayingService.OutputFile = nowPlaying.EnableNowPlayingFile ? nowPlaying.OutputFile : string.Empty;
            NowPlayingService.OutputFileEncoding = nowPlaying.OutputFileEncoding;
        }

        public void WindowSizeChanged(double width, double height)
        {
            WindowWidth = width;
            WindowHeight = height;
        }

        /// <summary>
        /// Runs each second on the window's thread (or, without one, on the timer's).
        /// </summary>
        private void UpdateTimer_Tick(object? state)
        {
            // Post queues the work and returns. If the window's thread is busy, ticks wait in its
            // queue.
            if (synchronizationContext != null)
                synchronizationContext.Post(_ => UpdateTick(), null);
            else
                UpdateTick();
        }

        private void UpdateTick()
        {
            if (updateTimer == null)
                return;

            // The schedule updates before it is asked for a due track, so the check below sees
            // this second's events.
            MediaLibraryScanner.UpdateTick();
            ScheduleManager.UpdateTick();
            // While playing, the player takes due events as its next track; stopped, they start it.
            if (!PlayerViewModel.CompletePlayer.IsPlaying && ScheduleManager.GetDueTrack(DateTime.Now) is BaseTrack dueTrack)
                PlayerViewModel.CompletePlayer.StartPlaybackExternal(dueTrack);
            WeatherUpdaterService.UpdateWeather();
            // Runs on every tick, after the player has had its chance to start a due track.
            MultiTrackManager.RemoveUnusedPlaylists();
        }

        private async Task CheckForUpdates()
        {
            try
            {
                // A null result is ignored.
                ReleaseInfo releaseInfo = await GithubApiService.GetLatestReleaseName();

                if (releaseInfo != null && IsNewerVersion(releaseInfo.Name))
                    ShowNewRelease(releaseInfo);
            }
            catch (Exception ex)
            {
                // A failed check, such as having no network, is only logged as a warning.
                ApplicationLogManager?.Warning("Update check failed.", "Application", ex);
            }
        }

        /// <summary>
        /// A release name such as "v1.2.3" or "1.2.3" is newer than this program's version.
        /// </summary>
        public static bool IsNewerVersion(string releaseName)
        {
            return Version.TryParse(releaseName.TrimStart('v', 'V'), out Version? version)
                && version > (typeof(MainViewModel).Assembly.GetName().Version ?? new Version(0, 0));
        }

        /// <summary>
        /// The text that the program shows on an error that nothing else caught, before it closes.
        /// </summary>
        public static string GetUnexpectedErrorMessage(Exception ex)
        {
            // The exception's message goes into the first text, followed by a blank line and the
            // closing notice.
            return string.Format(ViewsTexts.Application_Info_UnexpectedErrorOccurred, ex.Message) + Environment.NewLine + Environment.NewLine + ViewsTexts.Application_Info_NormallyProgramWouldClose;
        }

        /// <summary>
        /// Implemented in MainViewModel.Windows.cs.
        /// </summary>
        partial void ShowNewRelease(ReleaseInfo releaseInfo);

        /// <summary>
        /// Implemented in MainViewModel.PreListen.cs.
        /// </summary>
        partial void ClosePreListenPlayers();

        #endregion

        #region Players

        private CompletePlayer CreatePlayer(AudioPlayerType playerType, PlaylistManager playlistManager)
        {
            // Every player shares the same type manager, scanner, multi-track manager, track
            // builder, settings service and device manager. Only the playlist manager and the
            // player type differ.
            return new CompletePlayer(playerType, playlistManager, FileTypeManager, MediaLibraryScanner, MultiTrackManager, TrackBuilder, SettingsService, DeviceManager, ApplicationLogManager!);
        }

        /// <summary>
        /// The main player's command tracks act on the program: a playlist file track opens that
        /// playlist and plays on, a schedule file track loads those events, a silence-detector
        /// track switches the detector; each played track goes to the now-playing file.
        /// </summary>
        private void JoinMainPlayer(CompletePlayer player)
        {
            // The tokens read the player live at each export; nothing is copied when the track
            // starts.
            var playingTrackTokens = new PlayingTrackTokens(player);
            NowPlayingService.AddTokenizable(playingTrackTokens);

            player.PlayingPlaylistFileTrack += (s, e) =>
            {
                // OpenPlaylist shows its own error. Playback then continues from whatever playlist
                // is loaded, or stops.
                OpenPlaylist(e.PlaylistFileTrack.Filename);
                player.PlayNextTrackOrStop();
            };
            player.PlayingScheduleFileTrack += (s, e) => ScheduleManager.LoadEvents(e.ScheduleFileTrack.Filename);
            player.PlayingToggleSilenceDetectorTrack += (s, e) => player.SoundEngine.EnableSilenceDetector = e.TargetState;
            player.PlayingAudio += (s, e) =>
            {
                // The detected type depends on the file name, on whether the track is a web
                // stream, and on the file's tags.
                var fileType = FileTypeManager.DetectFileType(e.Filename, player.CurrentPlayingTrack is AudioWebTrack, playingTrackTokens.SongTags);
                // A missing type, or one without a custom template, falls back to the default
                // template.
                if (fileType?.UseCustomNowPlayingTemplate == true)
                    NowPlayingService.ExportNowPlaying(fileType.NowPlayingTemplateType, fileType.NowPlayingTemplateFile);
                else
                    NowPlayingService.ExportNowPlaying(NowPlayingTemplateType.Default);
            };
        }

        /// <summary>
        /// The tokens of the track the player is playing: its friendly name and, for audio files,
        /// its tags.
        /// </summary>
        private class PlayingTrackTokens : ITokenizable
        {
            private readonly CompletePlayer player;

            public PlayingTrackTokens(CompletePlayer player)
            {
                this.player = player;
            }

            /// <summary>
            /// Null for any track that is not an audio file, such as a web track.
            /// </summary>
            public SongTagsInfo? SongTags => (player.CurrentPlayingTrack as AudioFileTrack)?.SongTags;

            public Dictionary<string, string> GetTokens()
            {
                // Track tokens come first, and tag tokens overwrite them. For a key present in
                // both, the tag's value is kept.
                var tokens = player.CurrentPlayingTrack?.GetTokens() ?? new Dictionary<string, string>();
                foreach (var token in SongTags?.GetTokens() ?? new Dictionary<string, string>())
                    tokens[token.Key] = token.Value;
                return tokens;
            }
        }

        private void OpenAuxPlayer()
        {
            // Picks the first auxiliary type, in enum order, that no open player uses. After the
            // first of three open players closes, its type is the one reused.
            AudioPlayerType? playerType = Enum.GetValues<AudioPlayerType>().Where(x => x.IsAuxPlayer()).Cast<AudioPlayerType?>()
                .FirstOrDefault(x => AuxPlayers.All(p => p.CompletePlayer.PlayerType != x));

            if (playerType == null)
                return;

            // Raised before the player is added, while the count is still 0.
            if (AuxPlayers.Count == 0)
                OpeningFirstAuxPlayer?.Invoke();

            // Each auxiliary player gets its own playlist, with the same tag reading as the main
            // one.
            var playlistManager = new PlaylistManager(TrackBuilder);
            playlistManager.PlaylistAddedTracks += (s, e) => ReadTags(e.Tracks);
            playlistManager.PlaylistLoaded += (s, e) => ReadTags(playlistManager.Tracks);
            var player = new PlayerViewModel(CreatePlayer(playerType.Value, playlistManager));
            // The device is shared with the main player, which frees it when the program quits.
            player.CompletePlayer.SoundEngine.FreeDeviceOnClose = false;
            // Initialized before it is added, so the view never sees an uninitialized player.
            player.CompletePlayer.Initialize(ApplicationSettings);
            AuxPlayers.Add(player);

            OnPropertyChanged(nameof(ShowAuxiliaryPlayers));
        }

        private void CloseAuxPlayer()
        {
            // Closes the most recently opened player.
            PlayerViewModel? player = AuxPlayers.LastOrDefault();

            if (player == null)
                return;

            // Raised while the last player is still in the collection.
            if (AuxPlayers.Count == 1)
                ClosingLastAuxPlayer?.Invoke();

            // Its settings are saved before Terminate. Only then is it removed.
            player.CompletePlayer.SaveSettings(ApplicationSettings);
            player.CompletePlayer.Terminate();
            AuxPlayers.Remove(player);

            OnPropertyChanged(nameof(ShowAuxiliaryPlayers));
            ClosedAuxPlayer?.Invoke();
        }

        #endregion

        #region Playlist and explorer

        /// <summary>
        /// A folder or drive opens (a favourite whose folder is gone is dropped); an audio file is
        /// added to the playlist; a playlist file is opened in the playlist; a rotation or
        /// sequential playlist is added as one track.
        /// </summary>
        public async Task ShellItemDoubleClick()
        {
            ShellExplorerItem? item = SelectedShellItem;

            if (item == null)
                return;

            // A favourite whose folder was deleted is dropped from both the favourites and the
            // listed items instead of being opened.
            if (item.Type != ShellItemType.File && ShellExplorerService.FavoritePaths.Contains(item.Path) && !Directory.Exists(item.Path))
            {
                ShowWarning(ViewsTexts.MainWindow_Dialog_DeleteShellFavoriteDoesntExist);
                ShellExplorerService.FavoritePaths.Remove(item.Path);
                ShellExplorerService.Items.Remove(item);
                return;
            }

            if (item.Type != ShellItemType.File)
            {
                try
                {
                    // Only ShellExplorerException is turned into a warning; any other exception
                    // reaches the caller.
                    await ShellExplorerService.ExploreItem(item);
                }
                catch (ShellExplorerException ex)
                {
                    ShowWarning(string.Format(ViewsTexts.Misc_Error_CouldntOpenRequestedFolder, ex.Message));
                }

                SyncToggleButtons?.Invoke();

                return;
            }

            // A playlist file opens through OpenPlaylist, so it is added to the recent files.
            if (item is ShellExplorerFile file && file.FileType == ShellItemFileType.PlaylistFile)
            {
                OpenPlaylist(file.Path);
                return;
            }

            // Any other file goes to the playlist manager as a single-item list.
            AddFilesToPlaylist(new List<string>() { item.Path });
        }

        /// <summary>
        /// Goes up one folder and selects the folder that was left.
        /// </summary>
        public async Task ShellGoBack()
        {
            // Trailing separators are removed so that "C:\Music\" and "C:\Music" match after going
            // up.
            string? previousPath = ShellExplorerService.CurrentItem?.Path.TrimEnd(Path.DirectorySeparatorChar);

            await ShellExplorerService.GoBack();
            SyncToggleButtons?.Invoke();

            // No match, as at the top level where the path was null, leaves the selection
            // unchanged.
            ShellExplorerItem? item = ShellExplorerService.Items.FirstOrDefault(x => x.Path.TrimEnd(Path.DirectorySeparatorChar) == previousPath);

            if (item != null)
            {
                SelectedShellItem = item;
                FocusOnShellItem?.Invoke(item);
            }
        }

        /// <summary>
        /// Marks or unmarks the file browser's current folder as a favourite.
        /// </summary>
        private void ToggleShellFavorite()
        {
            // Remove returns false when the path is absent, and the path is then added, so one
            // call toggles it. At the top level the path is null and nothing changes.
            if (ShellCurrentPath is string path && !ShellExplorerService.FavoritePaths.Remove(path))
                ShellExplorerService.FavoritePaths.Add(path);

            SyncToggleButtons?.Invoke();
        }

        /// <summary>
        /// Every selected file is added; folders are skipped.
        /// </summary>
        public void AddToPlaylistFromShell(IList selectedItems)
        {
            // Items of any other type and all folders are skipped.
            var files = selectedItems.OfType<ShellExplorerItem>().Where(x => x.Type == ShellItemType.File).Select(x => x.Path).ToList();

            AddFilesToPlaylist(files);
        }

        public void AddFilesToPlaylist(List<string> files)
        {
            // An empty list does not reach the playlist manager.
            if (files.Count > 0)
                PlaylistManager.AddFiles(files);
        }

        public void OpenPlaylist(string filename)
        {
            try
            {
                // On failure the error is logged and shown, and the file is not put into the
                // recent files.
                PlaylistManager.LoadPlaylist(filename);
            }
            catch (Exception ex)
            {
                string message = string.Format(ViewsTexts.MainWindow_Error_PlaylistOpenGeneric, $"{filename}{Environment.NewLine}{ex.Message}");
                ApplicationLogManager?.Error(message, "Playlist", ex);
                ShowWarning(message);
                return;
            }

            // Opening the same file again updates its entry with the new time.
            RecentFilesService.UpsertFileInfo(new RecentFileInfo() { Filename = filename, LastOpenedDate = DateTime.Now });
        }

        /// <summary>
        /// Writes the playlist to its file; Save as, or a playlist without a file, asks for one
        /// first. The saved file goes into the recent files; a failure is shown.
        /// </summary>
        public void SavePlaylist(bool saveAs)
        {
            // Save as, or a playlist that has never been saved, asks for a name. A cancelled
            // prompt returns without saving.
            string? filename = saveAs || string.IsNullOrEmpty(PlaylistManager.Filename) ? AskPlaylistFilename() : PlaylistManager.Filename;

            if (filename == null)
                return;

            try
            {
                PlaylistManager.SavePlaylist(filename);
            }
            catch (Exception ex)
            {
                // A failed save is shown, and the file is not added to the recent files.
                ShowWarning(string.Format(ViewsTexts.MainWindow_Error_PlaylistSaveGeneric, filename, ex.Message));
                return;
            }

            RecentFilesService.UpsertFileInfo(new RecentFileInfo() { Filename = filename, LastOpenedDate = DateTime.Now });
        }

        /// <summary>
        /// The tags of the audio files among the tracks are read in the background; the reader
        /// is started again, as it stops polling once its queue is empty.
        /// </summary>
        private void ReadTags(IEnumerable<BaseTrack> tracks)
        {
            // Only audio file tracks are queued. Web, rotation and command tracks are left out.
            TrackTagsReaderService.AddTracksToRead(tracks.OfType<AudioFileTrack>().Select(x => x.Filename).ToList());
            TrackTagsReaderService.StartWorking();
        }

        private void TrackTagsReaderService_TagsReaded(object? sender, TrackTagsReadedEventArgs e)
        {
            // Tags go to every open player, since any playlist may hold the same file.
            PlayerViewModel.ApplyTags(e.FileTags);

            foreach (var auxPlayer in AuxPlayers)
                auxPlayer.ApplyTags(e.FileTags);
        }

        #endregion

        #region Hotkeys

        /// <summary>
        /// The main player's commands, and one opener for each window that nothing else opens.
        /// The README lists these keys.
        /// </summary>
        private Dictionary<string, KeyBinding> CreateKeyBindings()
        {
            // Reached only through KeyBindings, so it runs once, on first use.
            CompletePlayer player = PlayerViewModel.CompletePlayer;

            var bindings = new Dictionary<string, KeyBinding>()
            {
                { "StartPlayback", new KeyBinding(player.StartPlaybackCommand, Key.F5, ModifierKeys.None) },
                { "StopPlayback", new KeyBinding(player.StopPlaybackCommand, Key.F6, ModifierKeys.None) },
                { "Pause", new KeyBinding(PlayerViewModel.PauseCommand, Key.F7, ModifierKeys.None) },
                { "NextTrack", new KeyBinding(player.NextTrackCommand, Key.F8, ModifierKeys.None) },
                { "StopAfterCurrentTrack", new KeyBinding(player.ToggleStopAfterCurrentTrackCommand, Key.F9, ModifierKeys.None) },
                { "TalkOver", new KeyBinding(PlayerViewModel.TalkOverCommand, Key.T, ModifierKeys.Control) },
                { "PlaySelectedTrack", new KeyBinding(PlayerViewModel.SelectedTrackDoubleClickCommand, Key.F4, ModifierKeys.None) },
                { "Search", new KeyBinding(PlayerViewModel.FocusSearchCommand, Key.F, ModifierKeys.Control) },
                { "TogglePlayerHistory", new KeyBinding(PlayerViewModel.TogglePlayerHistoryCommand, Key.H, ModifierKeys.Control) },
                { "TogglePlaylistIndex", new KeyBinding(PlayerViewModel.TogglePlaylistIndexCommand, Key.I, ModifierKeys.Control) },
                { "ToggleEvents", new KeyBinding(ToggleEventsCommand, Key.E, ModifierKeys.Control) },
                { "ToggleSweepers", new KeyBinding(ToggleSweepersCommand, Key.W, ModifierKeys.Control) },
                { "SavePlaylist", new KeyBinding(new RelayCommand(p => SavePlaylist(false)), Key.S, ModifierKeys.Control) },
                { "SavePlaylistAs", new KeyBinding(new RelayCommand(p => SavePlaylist(true)), Key.S, ModifierKeys.Control | ModifierKeys.Shift) },
                { "OpenAuxPlayer", new KeyBinding(OpenAuxPlayerCommand, Key.A, ModifierKeys.Control | ModifierKeys.Shift) },
                { "CloseAuxPlayer", new KeyBinding(CloseAuxPlayerCommand, Key.X, ModifierKeys.Control | ModifierKeys.Shift) },
            };

            // Window openers come first, then the voice-over keys. A name repeated in any set
            // makes Dictionary.Add throw.
            AddWindowOpenerKeyBindings(bindings);
            AddVoiceOverKeyBindings(bindings);

            return bindings;
        }

        /// <summary>
        /// Implemented in MainViewModel.Windows.cs.
        /// </summary>
        partial void AddWindowOpenerKeyBindings(Dictionary<string, KeyBinding> bindings);

        /// <summary>
        /// Implemented in MainViewModel.PreListen.cs.
        /// </summary>
        partial void AddVoiceOverKeyBindings(Dictionary<string, KeyBinding> bindings);

        #endregion

        protected void OnPropertyChanged(string propertyName)
        {
            // Raised on the calling thread, with no marshalling.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
