/*
 * Opens, tracks and closes the pre-listen and voice-over player windows. File paths, URLs and
 * ready-made tracks all pass through one pre-listen overload, which keeps at most one pre-listen
 * window by closing the previous one first. Voice-over windows can be open in any number; each
 * goes into a window list, and those with a non-blank id are also indexed by id so callers can
 * stop, count or check them later. Window_Closed and the view-model Closing handlers keep this
 * state in step as windows close, also saving settings and the voice-over window position. Before
 * a voice-over starts, talk-over on the originating player may be switched on, and the voice-over
 * can wait for that switch to finish.
 */
using Salamandra.Audio.Services;
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Settings;
using Salamandra.Engine.Domain.Tracks;
using Salamandra.Engine.Services;
using Salamandra.Services.Players;
using Salamandra.ViewModel;
using Salamandra.ViewModel.Events;
using Salamandra.Views;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace Salamandra.Services
{
    public class PreListenService
    {
        #region Fields, Properties

        private bool _isClosingAll;
        /// <summary>
        /// The one pre-listen window now open, or null; Window_Closed resets it when that window
        /// closes.
        /// </summary>
        private PreListenTrackWindow _preListenTrackWindow;

        /// <summary>
        /// Voice-over windows opened and not yet closed; the pre-listen window is never added here.
        /// </summary>
        private List<Window> PlayerWindows { get; set; }
        /// <summary>
        /// Voice-over view models keyed by id, with exact, case-sensitive matching on keys; blank
        /// or whitespace ids are never added.
        /// </summary>
        private Dictionary<string, VoiceOverPlayerViewModel> TrackedVoiceOvers { get; set; }

        private readonly Dictionary<int, int> _voiceOverDeviceCount = new();

        public ApplicationSettings ApplicationSettings { get; set; }
        public SettingsService SettingsService { get; set; }
        public DeviceManager DeviceManager { get; set; }
        public FileTypeManager FileTypeManager { get; set; }
        public MediaLibraryScanner MediaLibraryScanner { get; set; }
        public MultiTrackManager MultiTrackManager { get; set; }
        public TrackBuilder TrackBuilder { get; set; }

        public DeviceSettings DeviceSettings => ApplicationSettings.DeviceSettings;

        private readonly object _lock = new();

        #endregion

        #region Constructors

        public PreListenService(ApplicationSettings applicationSettings, FileTypeManager fileTypeManager, MediaLibraryScanner mediaLibraryScanner,
            MultiTrackManager multiTrackManager, TrackBuilder trackBuilder, SettingsService settingsService,
            DeviceManager deviceManager)
        {
            PlayerWindows = new List<Window>();
            TrackedVoiceOvers = new Dictionary<string, VoiceOverPlayerViewModel>();

            ApplicationSettings = applicationSettings;
            FileTypeManager = fileTypeManager;
            MediaLibraryScanner = mediaLibraryScanner;
            MultiTrackManager = multiTrackManager;
            TrackBuilder = trackBuilder;
            SettingsService = settingsService;
            DeviceManager = deviceManager;
        }

        #endregion

        #region Methods

        #region Pre-Listen
        public void OpenPreListen(string filename, bool isUrl = false)
        {
            if (!isUrl)
            {
                var track = new AudioFileTrack
                {
                    Filename = filename,
                    FriendlyName = Path.GetFileNameWithoutExtension(filename)
                };

                OpenPreListen(track);
            }
            else
            {
                var url = filename;
                if (url.Contains('*'))
                {
                    url = url.Split('*').FirstOrDefault();
                }

                if (url != null)
                {
                    var track = new AudioWebTrack
                    {
                        Filename = url,
                        FriendlyName = url
                    };

                    OpenPreListen(track);
                }
            }
        }

        /// <summary>
        /// Passes customVolume as true, so the given volume reaches the pre-listen view model.
        /// </summary>
        public void OpenPreListen(string filename, float volume)
        {
            var track = new AudioFileTrack
            {
                Filename = filename,
                FriendlyName = Path.GetFileNameWithoutExtension(filename)
            };

            OpenPreListen(track, true, volume);
        }

        /// <summary>
        /// The volume is always set as CustomVolume, so -1 reaches the view model when no volume is
        /// given.
        /// </summary>
        public void OpenPreListen(BaseTrack baseTrack, bool customVolume = false, float volume = -1)
        {
            #region Close previous pre listen track

            // Close raises Window_Closed, which nulls the field; the new window is stored
            // afterwards.
            if (_preListenTrackWindow != null)
                _preListenTrackWindow.Close();

            #endregion

            var viewModel = new PreListenTrackViewModel(baseTrack, ApplicationSettings, FileTypeManager, MediaLibraryScanner, MultiTrackManager, TrackBuilder, SettingsService, DeviceManager)
            {
                CustomVolume = volume
            };

            // On closing, the view model writes its settings into the shared ApplicationSettings.
            viewModel.Closing += PreListenTrackViewModel_Closing;

            var player = new PreListenTrackWindow(viewModel);
            player.Closed += Window_Closed;
            // Owner is the currently active window, or null when no window is active.
            player.Owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);
            player.Show();

            _preListenTrackWindow = player;
        }

        private void PreListenTrackViewModel_Closing(object sender, EventArgs e)
        {
            if (sender is not PreListenTrackViewModel viewModel)
                throw new NullReferenceException(nameof(viewModel));

            viewModel.SaveSettings(ApplicationSettings);
        }

        #endregion

        #region Voice Over
        /// <summary>
        /// Voice-over windows reuse the cart window position settings, so each new one opens where
        /// the last one was closed.
        /// </summary>
        private void SaveVoiceOverPlayerPosition(double top, double left)
        {
            ApplicationSettings.VisualSettings.CartWindowTop = top;
            ApplicationSettings.VisualSettings.CartWindowLeft = left;
        }

        private void OpenVoiceOverPlayer(VoiceOverAudio voiceOver, AudioPlayerType originPlayerType, VoiceOverPlayerMode playerMode, Action soundEnded = null, double soundEndedPos = -1)
        {
            // In Cartwall mode the origin is reported as CustomCart, whatever originPlayerType is
            // passed.
            var originPlayer = playerMode != VoiceOverPlayerMode.Cartwall ? originPlayerType : AudioPlayerType.CustomCart;

            var viewModel = new VoiceOverPlayerViewModel(voiceOver, playerMode, originPlayer, ApplicationSettings, FileTypeManager, MediaLibraryScanner, MultiTrackManager, TrackBuilder, SettingsService, DeviceManager);
            viewModel.Closing += VoiceOverPlayerViewModel_Closing;
            viewModel.SoundEndedAction = soundEnded;
            // -1 means no end position was given.
            viewModel.SoundEndedPos = soundEndedPos;

            var player = new VoiceOverPlayerWindow(viewModel);
            player.Closed += Window_Closed;
            player.Owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);
            player.WindowStartupLocation = WindowStartupLocation.Manual;
            player.Top = ApplicationSettings.VisualSettings.CartWindowTop;
            player.Left = ApplicationSettings.VisualSettings.CartWindowLeft;
            // The window appears without taking focus from the window the user is working in.
            player.ShowActivated = false;

            if (!string.IsNullOrWhiteSpace(voiceOver.Id))
            {
                // A second voice-over with the same id replaces the tracked view model. The
                // earlier window stays open but can no longer be found by id, and its closing
                // leaves the newer entry tracked.
                if (TrackedVoiceOvers.ContainsKey(voiceOver.Id))
                    TrackedVoiceOvers[voiceOver.Id] = viewModel;
                else
                    TrackedVoiceOvers.Add(voiceOver.Id, viewModel);
            }

            // Added whatever the id, so CloseAllPlayers also reaches untracked voice-overs.
            PlayerWindows.Add(player);
            player.Show();
        }

        private void VoiceOverPlayerViewModel_Closing(object sender, VoiceOverPlayerClosingEventArgs e)
        {
            if (sender is not VoiceOverPlayerViewModel viewModel)
                throw new NullReferenceException(nameof(viewModel));

            // Removal checks reference equality with the tracked entry, so an older window
            // replaced under the same id does not remove its successor.
            if (!string.IsNullOrWhiteSpace(viewModel.VoiceOverAudio.Id) && TrackedVoiceOvers.GetValueOrDefault(viewModel.VoiceOverAudio.Id) == viewModel)
            {
                TrackedVoiceOvers.Remove(viewModel.VoiceOverAudio.Id);
            }

            // The position is saved only when both coordinates are supplied.
            if (e.Top.HasValue && e.Left.HasValue)
            {
                SaveVoiceOverPlayerPosition(e.Top.Value, e.Left.Value);
            }
        }

        /// <summary>
        /// With no talk-over requested, or talk-over already on for the origin player, the
        /// voice-over opens at once with no end action. Otherwise talk-over is switched on and the
        /// voice-over gets talkOverEnd as its sound-ended action, so talk-over is switched off
        /// again when it ends; with WaitTalkOverEndToStart the opening is handed to ToggleTalkOver
        /// as its callback instead of running now.
        /// </summary>
        public void PlayVoiceOverAudio(PlayerViewModel playerViewModel, VoiceOverAudio voiceOverAudio, VoiceOverPlayerMode playerMode)
        {
            var completePlayer = playerViewModel.CompletePlayer;

            Action executeAction = () =>
            {
                OpenVoiceOverPlayer(voiceOverAudio, completePlayer.PlayerType, playerMode);
            };

            // Part 2, talk over wait
            Action talkOverEnd = null;

            bool waitTalkOver = voiceOverAudio.EnableTalkOver && voiceOverAudio.WaitTalkOverEndToStart;

            if (voiceOverAudio.EnableTalkOver && !completePlayer.IsTalkOverEnabled)
            {
                talkOverEnd = () =>
                {
                    #region Cancel talk over and wait

                    // Checked again because talk-over may already have been turned off elsewhere
                    // by the time the voice-over ends.
                    if (completePlayer.IsTalkOverEnabled)
                    {
                        completePlayer.ToggleTalkOver(ApplicationSettings.SoundSettings.TalkOverParameters[TalkOverParameterType.Default]);
                    }

                    #endregion
                };

                executeAction = () =>
                {
                    // The stored TalkOverEndPos is divided by 1000 before it is passed on; without
                    // UseTalkOverEndPos, -1 is sent.
                    OpenVoiceOverPlayer(voiceOverAudio, completePlayer.PlayerType, playerMode, talkOverEnd, voiceOverAudio.UseTalkOverEndPos ? voiceOverAudio.TalkOverEndPos / 1000 : -1);
                };

                completePlayer.ToggleTalkOver(ApplicationSettings.SoundSettings.TalkOverParameters[TalkOverParameterType.Default], waitTalkOver ? executeAction : null);
            }
            else
                waitTalkOver = false;

            if (!waitTalkOver)
                executeAction();
        }

        /// <summary>
        /// Closes all screens and window
        /// </summary>
        public void CloseAllPlayers()
        {
            // Window_Closed fires during each Close call below. While this flag is set it leaves
            // PlayerWindows alone, so the foreach is not enumerating a list that changes under it,
            // which would throw. The list is emptied once every window is closed.
            _isClosingAll = true;

            // Goes through Window_Closed like any other close, which resets the pre-listen field.
            if (_preListenTrackWindow != null)
                _preListenTrackWindow.Close();

            foreach (var playerWindow in PlayerWindows)
            {
                playerWindow.Close();
            }
            PlayerWindows.Clear();

            _isClosingAll = false;
        }

        #endregion

        /// <summary>
        /// Detaches itself so a window never triggers this twice, forgets the pre-listen window if
        /// it was that one, and drops the window from the list except during a bulk close.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (sender is not Window window)
                throw new InvalidOperationException("Sender should be a window");

            window.Closed -= Window_Closed;

            if (_preListenTrackWindow == window)
                _preListenTrackWindow = null;

            if (!_isClosingAll)
                PlayerWindows.Remove(window);
        }

        /// <summary>
        /// Either closes at once or fades out; entry removal from TrackedVoiceOvers is left to the
        /// view model's Closing event.
        /// </summary>
        private void CloseVoiceOver(VoiceOverPlayerViewModel voiceViewModel, bool stopWithFade)
        {
            if (!stopWithFade)
                voiceViewModel.ClosePreListenCommand.Execute(null);
            else
                voiceViewModel.StopWithFadeCommand.Execute(null);
        }

        /// <summary>
        /// Stops a voice over by its Ident and closes the Window.
        /// </summary>
        public void StopVoiceOver(string id, bool stopWithFade)
        {
            // An unknown id is ignored; a null id throws from the dictionary lookup.
            if (!TrackedVoiceOvers.TryGetValue(id, out VoiceOverPlayerViewModel viewModel))
                return;

            CloseVoiceOver(viewModel, stopWithFade);
        }

        public void StopVoiceOvers(string prefix, bool stopWithFade)
        {
            // Copied to a list first, so the loop does not enumerate the dictionary if closing a
            // voice-over removes its entry.
            var voiceOvers = TrackedVoiceOvers.Values.Where(x => x.VoiceOverAudio.Id.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).ToList();
            foreach (var voiceViewModel in voiceOvers)
            {
                CloseVoiceOver(voiceViewModel, stopWithFade);
            }
        }

        /// <summary>
        /// Only voice-overs with a non-blank id are tracked, so windows without one are never
        /// counted. A blank prefix matches any tracked entry; otherwise the match is
        /// case-insensitive, so "Jingle" matches "jingle_01".
        /// </summary>
        public bool IsAnyVoiceOverPlaying(string prefix = "")
        {
            if (string.IsNullOrWhiteSpace(prefix))
                return TrackedVoiceOvers.Count > 0;
            else
                return TrackedVoiceOvers.Keys.Any(x => x.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Counts the number of voice overs that are playing at the moment.
        /// Empty prefix, returns all voice overs playing.
        /// </summary>
        public int CountVoiceOverPlaying(string prefix = "")
        {
            // Same matching as IsAnyVoiceOverPlaying, but it returns a count. Ids equal their
            // keys, so filtering on values gives the same result as filtering on keys.
            if (string.IsNullOrWhiteSpace(prefix))
                return TrackedVoiceOvers.Count;
            else
                return TrackedVoiceOvers.Values.Count(x => x.VoiceOverAudio.Id.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// With multiple, the id is used as a case-insensitive prefix, so "ad" also counts "AD_2",
        /// and a blank id counts every tracked voice-over; without it, only an exact,
        /// case-sensitive key match counts.
        /// </summary>
        public bool CheckVoiceOverPlaying(string id, bool multiple = true)
        {
            if (multiple)
                return CountVoiceOverPlaying(id) > 0;
            else
                return TrackedVoiceOvers.ContainsKey(id);
        }

        #endregion
    }
}
