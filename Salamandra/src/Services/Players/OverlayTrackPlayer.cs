#nullable enable

using Salamandra.Audio.Events;
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Services;
using System;

namespace Salamandra.Services.Players
{
    /// <summary>
    /// The player of a pre-listen or voice-over window: one track at a given volume, over the
    /// program (no log), stopped at once or with a fade. PlaybackStopped tells when it stopped.
    /// </summary>
    public class OverlayTrackPlayer : TrackPlayer
    {
        private int _fadingStreamIndex = -1;
        private double _fadeSeconds;
        private DateTime _fadeEnd;
        private float _volume = 1;

        public event EventHandler? PlaybackStopped;

        public OverlayTrackPlayer(AudioPlayerType audioPlayerType, FileTypeManager fileTypeManager, MediaLibraryScanner mediaLibraryScanner, MultiTrackManager multiTrackManager, TrackBuilder trackBuilder, SettingsService settingsService, DeviceManager deviceManager)
            : base(audioPlayerType, fileTypeManager, mediaLibraryScanner, multiTrackManager, trackBuilder, settingsService, deviceManager)
        {
            IsOverlay = true;
            // The device is shared with the player it plays over: closing the overlay leaves it open.
            SoundEngine.FreeDeviceOnClose = false;
            // Every file it plays (the next of several, or the same again in loop mode) takes the volume;
            // one that starts during a stop with fade goes on with the fade, to silence at its end.
            PlayingAudio += (s, e) =>
            {
                if (!SoundEngine.SoundStreams.TryGetValue(e.StreamId, out var stream)) return;
                if (_fadingStreamIndex == -1) { stream.SlideVolume(_volume, 0); return; }

                var seconds = Math.Max((_fadeEnd - DateTime.Now).TotalSeconds, 0.001);
                stream.SlideVolume(_volume * seconds / _fadeSeconds, 0);
                _fadingStreamIndex = e.StreamId;
                SoundEngine.SlideStreamVolume(e.StreamId, 0, seconds);
            };
        }

        public void PlayVoiceOver(BaseTrack track, float volume)
        {
            _volume = volume;
            StartPlayback(track, true);
        }

        /// <summary>
        /// Slides the sound down and stops when it is silent; false when there is no sound to fade.
        /// </summary>
        public bool StopWithFade(double seconds)
        {
            if (seconds <= 0 || !SoundEngine.SlideStreamVolume(SoundStreamIndex, 0, seconds))
                return false;

            _fadingStreamIndex = SoundStreamIndex;
            _fadeSeconds = seconds;
            _fadeEnd = DateTime.Now.AddSeconds(seconds);
            return true;
        }

        /// <summary>
        /// The pre-listen player plays on the cue device.
        /// </summary>
        protected override void OnInitializeSoundEngine()
        {
            if (PlayerType == AudioPlayerType.PreListen)
                DeviceManager.ApplyCueDevice(SoundEngine);

            SoundEngine.StreamSlided += SoundEngine_StreamSlided;

            base.OnInitializeSoundEngine();
        }

        protected override void OnTerminating()
        {
            SoundEngine.StreamSlided -= SoundEngine_StreamSlided;

            base.OnTerminating();
        }

        protected override void OnStoppedPlayback(bool manual)
        {
            base.OnStoppedPlayback(manual);

            PlaybackStopped?.Invoke(this, EventArgs.Empty);
        }

        private void SoundEngine_StreamSlided(object? sender, StreamSlidedEventArgs e)
        {
            if (e.StreamId == _fadingStreamIndex && e.StreamId == SoundStreamIndex)
                StopPlayback(true);
        }
    }
}
