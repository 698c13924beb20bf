/*
 * Builds a separate OverlayTrackPlayer of the PreListen type for one track, but does not start it;
 * Initialize initializes it and plays the track. CustomVolume must be set before Initialize,
 * because it is read only there. Terminate stops playback and raises Closing while the player
 * still exists, then frees the player.
 */
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Settings;
using Salamandra.Engine.Services;
using Salamandra.Services.Players;
using Salamandra.Windows.Commands;
using System;
using System.Windows.Input;

namespace Salamandra.ViewModel
{
    /// <summary>
    /// Plays one track (file, URL or playlist track) on the pre-listen device. Terminate stops it and
    /// raises Closing, so the owner saves the settings before the player is freed.
    /// </summary>
    public class PreListenTrackViewModel
    {
        #region Fields, Properties

        /// <summary>
        /// Makes Terminate run once even if it is reached again, for example from both the stop
        /// path and the window closing.
        /// </summary>
        private bool _terminated;

        public BaseTrack Track { get; }
        public ApplicationSettings ApplicationSettings { get; }
        public OverlayTrackPlayer TrackPlayer { get; }

        /// <summary>
        /// Volume of this track; -1 means none (full volume).
        /// </summary>
        public float CustomVolume { get; set; } = -1;

        public ICommand StopCommand { get; }

        #endregion

        #region Events

        public event EventHandler? Closing;
        public event Action? CloseWindowAction;

        #endregion

        #region Constructors

        public PreListenTrackViewModel(BaseTrack baseTrack, ApplicationSettings applicationSettings, FileTypeManager fileTypeManager, MediaLibraryScanner mediaLibraryScanner,
            MultiTrackManager multiTrackManager, TrackBuilder trackBuilder, SettingsService settingsService, DeviceManager deviceManager)
        {
            Track = baseTrack;
            ApplicationSettings = applicationSettings;

            TrackPlayer = new OverlayTrackPlayer(AudioPlayerType.PreListen, fileTypeManager, mediaLibraryScanner, multiTrackManager, trackBuilder, settingsService, deviceManager);

            // Stop only asks the window to close; playback itself stops in Terminate.
            StopCommand = new RelayCommand(p => CloseWindowAction?.Invoke());
        }

        #endregion

        #region Methods

        public void Initialize()
        {
            TrackPlayer.Initialize(ApplicationSettings);
            // A CustomVolume of 0 is honoured as silence; any negative value plays at 1.
            TrackPlayer.PlayVoiceOver(Track, CustomVolume >= 0 ? CustomVolume : 1);
        }

        public void SaveSettings(ApplicationSettings applicationSettings)
        {
            TrackPlayer.SaveSettings(applicationSettings);
        }

        public void Terminate()
        {
            if (_terminated)
                return;

            _terminated = true;

            if (TrackPlayer.IsPlaying)
                TrackPlayer.StopPlayback(true);

            // Closing is raised before TrackPlayer.Terminate, so handlers can still call
            // SaveSettings on a live player.
            Closing?.Invoke(this, EventArgs.Empty);

            TrackPlayer.Terminate();
        }

        #endregion
    }
}
