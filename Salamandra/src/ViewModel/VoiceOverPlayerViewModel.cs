using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Settings;
using Salamandra.Engine.Services;
using Salamandra.Services.Players;
using Salamandra.ViewModel.Events;
using Salamandra.Windows.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Salamandra.ViewModel
{
    /// <summary>
    /// Plays one voice-over (or, in cartwall mode, one cart) on a player of its own, over the program.
    /// SoundEndedAction runs once: at SoundEndedPos when one is set, otherwise when the sound ends
    /// or the player closes. The window closes when the sound ends.
    /// </summary>
    public class VoiceOverPlayerViewModel
    {
        #region Fields, Properties

        /// <summary>
        /// The carts playing now, for the cartwall's one-at-a-time and repeat settings.
        /// </summary>
        private static readonly List<VoiceOverPlayerViewModel> _playingCarts = new();

        private bool _soundEnded;
        private bool _terminated;

        public VoiceOverAudio VoiceOverAudio { get; }
        public VoiceOverPlayerMode PlayerMode { get; }
        public ApplicationSettings ApplicationSettings { get; }
        public OverlayTrackPlayer TrackPlayer { get; }

        public Action? SoundEndedAction { get; set; }

        /// <summary>
        /// Seconds from the start of the sound; -1 means none.
        /// </summary>
        public double SoundEndedPos { get; set; } = -1;

        public ICommand ClosePreListenCommand { get; }
        public ICommand StopWithFadeCommand { get; }

        #endregion

        #region Events

        public event Func<double>? GetWindowTopAction;
        public event Func<double>? GetWindowLeftAction;
        public event Action? CloseWindowAction;
        public event EventHandler<VoiceOverPlayerClosingEventArgs>? Closing;

        #endregion

        #region Constructors

        public VoiceOverPlayerViewModel(VoiceOverAudio voiceOverAudio, VoiceOverPlayerMode playerMode, AudioPlayerType originPlayerType, ApplicationSettings applicationSettings,
            FileTypeManager fileTypeManager, MediaLibraryScanner mediaLibraryScanner, MultiTrackManager multiTrackManager, TrackBuilder trackBuilder,
            SettingsService settingsService, DeviceManager deviceManager)
        {
            VoiceOverAudio = voiceOverAudio;
            PlayerMode = playerMode;
            ApplicationSettings = applicationSettings;

            // The player plays on the device of the origin player (the cart device in cartwall mode).
            TrackPlayer = new OverlayTrackPlayer(originPlayerType, fileTypeManager, mediaLibraryScanner, multiTrackManager, trackBuilder, settingsService, deviceManager);
            TrackPlayer.PlaybackStopped += TrackPlayer_PlaybackStopped;

            ClosePreListenCommand = new RelayCommand(p => Close());
            StopWithFadeCommand = new RelayCommand(p => StopWithFade());
        }

        #endregion

        #region Methods

        public void Initialize()
        {
            TrackPlayer.Initialize(ApplicationSettings);
            TrackPlayer.EnableLoopMode = VoiceOverAudio.EnableLoopMode;

            if (PlayerMode == VoiceOverPlayerMode.Cartwall && !ApplyCartwallSettings())
            {
                Close();
                return;
            }

            TrackPlayer.PlayVoiceOver(VoiceOverAudio.Track, VoiceOverAudio.Volume);

            if (SoundEndedPos >= 0 && TrackPlayer.IsPlaying)
                TrackPlayer.SoundEngine.SetupStreamPosSync(TrackPlayer.SoundStreamIndex, SoundEndedPos, OnSoundEnded);
        }

        /// <summary>
        /// Without AllowRepeatCart a cart already playing is not started again; with AllowOneAtTime
        /// the other carts stop first (with fade when StopWithFade is set).
        /// </summary>
        private bool ApplyCartwallSettings()
        {
            var cartwallSettings = ApplicationSettings.CartwallSettings;

            lock (_playingCarts)
            {
                if (!cartwallSettings.AllowRepeatCart && !string.IsNullOrWhiteSpace(VoiceOverAudio.Id) && _playingCarts.Any(x => x.VoiceOverAudio.Id == VoiceOverAudio.Id))
                    return false;

                if (cartwallSettings.AllowOneAtTime)
                {
                    foreach (var cart in _playingCarts.ToList())
                        cart.Stop(cartwallSettings.StopWithFade);
                }

                _playingCarts.Add(this);
            }

            return true;
        }

        private void Stop(bool withFade)
        {
            if (withFade)
                StopWithFade();
            else
                Close();
        }

        private void StopWithFade()
        {
            if (!TrackPlayer.IsPlaying || !TrackPlayer.StopWithFade(ApplicationSettings.SoundSettings.VoiceOverStopWithFadeSeconds))
                Close();
        }

        /// <summary>
        /// Without a window (nothing attached to CloseWindowAction) the player is terminated here.
        /// </summary>
        private void Close()
        {
            if (CloseWindowAction != null)
                CloseWindowAction();
            else
                Terminate();
        }

        private void OnSoundEnded()
        {
            if (_soundEnded)
                return;

            _soundEnded = true;
            SoundEndedAction?.Invoke();
        }

        private void TrackPlayer_PlaybackStopped(object? sender, EventArgs e)
        {
            OnSoundEnded();

            if (!_terminated)
                Close();
        }

        /// <summary>
        /// Stops the sound, ends the talk-over (when not ended yet), reports the window position and
        /// frees the player.
        /// </summary>
        public void Terminate()
        {
            if (_terminated)
                return;

            _terminated = true;

            lock (_playingCarts)
                _playingCarts.Remove(this);

            TrackPlayer.PlaybackStopped -= TrackPlayer_PlaybackStopped;

            if (TrackPlayer.IsPlaying)
                TrackPlayer.StopPlayback(true);

            OnSoundEnded();

            Closing?.Invoke(this, new VoiceOverPlayerClosingEventArgs(GetWindowTopAction?.Invoke(), GetWindowLeftAction?.Invoke()));

            TrackPlayer.Terminate();
        }

        #endregion
    }
}
